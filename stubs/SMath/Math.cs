// A stand-in for the SMath Studio host's API (namespace SMath.Math): the worksheet context and the
// symbolic step, which this stand-in leaves out.
using SMath.Manager;

namespace SMath.Math
{
    public class Store
    {
        /// <summary>
        /// The worksheet's full file name.
        /// </summary>
        public string FileName { get; protected set; }
    }

    public class ActionContext : Store
    {
        public ActionContext(string fileName)
        {
            FileName = fileName;
        }
    }

    public static class Decision
    {
        /// <summary>
        /// There is no symbolic engine here: the argument's terms go on to Expression.Calculate as
        /// they are.
        /// </summary>
        public static Term[] Preprocessing(Term[] terms, ref Store context)
        {
            return terms;
        }
    }

    public interface IPluginLowLevelEvaluation : IPlugin
    {
        bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result);
    }
}

/*
 * Finds functions by reflection over its own assembly and routes the host's calls to them.
 * Initialize must run first: it fills the function list and TermsHandled, and both evaluation
 * methods depend on them; a second call rebuilds both. A call is matched by name and argument
 * count, so one type can serve several counts as separate instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace MathcadFileAccess
{
    /// <summary>
    /// The class the host loads: it registers every function of this assembly once for each
    /// argument count in its Arguments list, and hands each call to the function it names.
    /// </summary>
    public class Plugin : IPluginHandleEvaluation, IPluginLowLevelEvaluation
    {
        /// <summary>
        /// Holds one instance per function type and argument count, in the order the assembly lists
        /// its types.
        /// </summary>
        private List<IFunction> functions = new List<IFunction>();

        public TermInfo[] TermsHandled { get; private set; }

        public void Initialize()
        {
            functions.Clear();
            foreach (Type type in typeof(Plugin).Assembly.GetTypes())
            {
                // A type is registered only if it implements IFunction and has a public static
                // field named Arguments, which is read as an int array.
                FieldInfo arguments = type.GetField("Arguments", BindingFlags.Public | BindingFlags.Static);
                if (!typeof(IFunction).IsAssignableFrom(type) || arguments == null) continue;
                // Each count builds its own instance through a constructor that takes the count;
                // Arguments of {1, 2} gives two instances.
                foreach (int childCount in (int[])arguments.GetValue(null))
                    functions.Add((IFunction)Activator.CreateInstance(type, childCount));
            }
            // Descriptions are chosen by the UI language's three-letter name when Initialize runs,
            // as RegistrationTests checks.
            TermsHandled = functions.Select(f => f.GetTermInfo(GlobalParams.CurLang3Letter)).ToArray();
        }

        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            IFunction function = Find(root);
            // Gives false when no registered function matches the term.
            return function != null && function.ExpressionEvaluation(root, args, ref context, ref result);
        }

        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            IFunction function = Find(value);
            return function != null && function.NumericEvaluation(value, args, ref result);
        }

        private IFunction Find(Term root)
        {
            // If two functions share a name and count, the first in the list wins.
            return functions.Find(f => f.Info.Text == root.Text && f.Info.ArgsCount == root.ArgsCount);
        }
    }
}

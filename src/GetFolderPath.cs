/*
 * Exposes a worksheet function that turns one numeric argument into a special folder identifier
 * and returns that folder's path as a quoted text value. Only the numeric evaluation path does the
 * work, and the term info declares a single real argument.
 */
using System;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace MathcadFileAccess.Functions
{
    public class GetFolderPath : IFunction
    {
        private Term info;
        public Term Info
        {
            get
            {
                return this.info;
            }
        }
        private KeyValueList<string, string> description = new KeyValueList<string, string>()
        {
            { "ENG", "Gets the path to the system special folder identified by the specified enumeration." },
            { "RUS", "Возвращает путь к специальным системным папкам, заданным идентификаторами." },
            { "UKR", "Возвращает путь к специальным системным папкам, заданным идентификаторами." },
            { "BEL", "Возвращает путь к специальным системным папкам, заданным идентификаторами." },
        };
        public GetFolderPath(int childCount)
        {
            this.info = new Term(
                "GetFolderPath",
                TermType.Function,
                childCount);
        }

        /// <summary>
        /// The English entry is taken first and is replaced only when a key equals lang exactly, so
        /// an unknown or differently cased code yields the English text.
        /// </summary>
        public TermInfo GetTermInfo(string lang)
        {
            var desc = description.Find(x => x.Key.Equals("ENG")).Value;
            foreach (var item in description)
                if (item.Key.Equals(lang))
                    desc = item.Value;
            return new TermInfo(this.info.Text, this.info.Type, desc, 0, true, new ArgumentInfo[]{
            new ArgumentInfo(ArgumentSections.Real)});
        }
        public static int[] Arguments = { 1 };
        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            return true;
        }

        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            try {
                // The number is truncated to an int before the enum cast, so 5.9 becomes 5; a
                // value that names no defined folder makes Environment.GetFolderPath throw.
                Environment.SpecialFolder folder = (Environment.SpecialFolder)((int)args[0].obj.ToDouble());
                result = new TDouble($"\"{ Environment.GetFolderPath(folder) }\"");
            }
            catch
            {
                // On failure the result is set to an empty quoted string and the exception still
                // propagates to the caller.
                result = new TDouble("\"\"");
                throw;
            }

            return true;
        }

    }
}

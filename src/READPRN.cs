/*
 * Registers a worksheet function name with localized descriptions and term info that declares one
 * string argument.
 */
using System;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace MathcadFileAccess.Functions
{
    public class READPRN : IFunction
    {
        private Term info;
        public Term Info
        {
            get
            {
                return this.info;
            }
        }
        /// <summary>
        /// Descriptions keyed by language code; the ENG entry should stay, since GetTermInfo starts
        /// from it before looking for the requested language.
        /// </summary>
        private KeyValueList<string, string> description = new KeyValueList<string, string>()
        {
            { "ENG", "Returns an array containing the contents of the ASCII file." },
            { "RUS", "Возвращает массив с содержимым ASCII файла." },
            { "UKR", "Возвращает массив с содержимым ASCII файла." },
            { "BEL", "Возвращает массив с содержимым ASCII файла." },
        };
        public READPRN(int childCount)
        {
            // childCount is stored in the function's Term, which Info returns.
            this.info = new Term(
                "READPRN",
                TermType.Function,
                childCount);
        }

        /// <summary>
        /// Picks the description for lang the same way as the other functions: ENG first, then an
        /// exact key match overrides it, so an unlisted language gets the English text.
        /// </summary>
        public TermInfo GetTermInfo(string lang) {
            var desc = description.Find(x => x.Key.Equals("ENG")).Value;
            foreach (var item in description)
                if (item.Key.Equals(lang))
                    desc = item.Value;
            return new TermInfo(this.info.Text, this.info.Type, desc, 0, true, new ArgumentInfo[] {
            new ArgumentInfo(ArgumentSections.String)});
        }

        public static int[] Arguments = { };
        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            return true;
        }

        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            return true;
        }
    }
}

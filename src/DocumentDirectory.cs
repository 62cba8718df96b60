/*
 * Defines a one-argument operator that ignores its argument and returns the current document's
 * folder as text, wrapped in quotes and ending in a backslash. GetTermInfo returns the description
 * for the requested language.
 */
using System;
using System.Linq;
using SMath.Math;
using SMath.Manager;
using SMath.Math.Numeric;
using System.IO;

namespace MathcadFileAccess.Functions
{
	public class DocumentDirectory : IFunction
    {
		private Term info;
        public Term Info
        {
            get { return info; }
        }

        private KeyValueList<string, string> description = new KeyValueList<string, string>
        {
            { "ENG", "Gets the fully qualified path of the current document." },
            { "RUS", "Возвращает полный путь до текущего документа." },
            { "UKR", "Возвращает полный путь до текущего документа." },
            { "BEL", "Возвращает полный путь до текущего документа." }
        };
		
        public DocumentDirectory(int childCount)
        {
            info = new Term("DocumentDirectory", TermType.Operator, childCount);
        }

        public TermInfo GetTermInfo(string lang)
        {
            // English is read first, so a language code that is not in the list still gets a
            // description. The loop then replaces it with the last entry whose key matches lang.
            string description = this.description.Find(x => x.Key.Equals("ENG")).Value;
            foreach (var item in this.description) if (item.Key.Equals(lang)) description = item.Value;
			return new TermInfo(info.Text, info.Type, description, FunctionSections.None, true, new ArgumentInfo[] { 
                new ArgumentInfo(ArgumentSections.Last)
            });
        }

        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // For a document at C:\docs\calc.sm the text becomes "C:\docs\", with the quotes
            // included.
            var tn = new TDouble(string.Format("\"{0}\\\"", Path.GetDirectoryName(context.FileName)));
            result = tn.ToTerms();
            return true;
        }

        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            return true;
        }

        public static int[] Arguments = { 1 };
    }
}

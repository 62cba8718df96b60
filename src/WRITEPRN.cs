/*
 * Registers a worksheet function whose metadata offers one required and one optional scalar
 * argument. ExpressionEvaluation reports success without assigning a result, and NumericEvaluation
 * sets the result to 0 and reports success.
 */
using System;
using SMath.Manager;
using SMath.Math.Numeric;

namespace MathcadFileAccess.Functions
{
	public class WRITEPRN : IFunction
	{
		private Term info;
		public static int[] Arguments = { };
		
		public SMath.Manager.Term Info {
			get { return info; }
		}
		
		private KeyValueList<string, string> description = new KeyValueList<string, string> {
			{ "ENG", "Writes the contents of the array M to a delimited ASCII file." },
			{ "RUS", "Записывает содержимое массива M в ASCII файл с разделителями." },
			{ "UKR", "Записывает содержимое массива M в ASCII файл с разделителями." },
			{ "BEL", "Записывает содержимое массива M в ASCII файл с разделителями." }
		};
		
		public WRITEPRN(int childCount)
		{
			info = new Term("WRITEPRN", TermType.Function, childCount);
		}
		
		public SMath.Manager.TermInfo GetTermInfo(string lang)
		{
			// As in the other functions, English is kept unless lang matches another key exactly.
			string descriptionInCurrentLanguage = description.Find(x => x.Key.Equals("ENG")).Value;
			
			foreach (var item in description) {
				if (item.Key.Equals(lang)) {
					descriptionInCurrentLanguage = item.Value;
				}
			}
			
			// The first argument is required and the second optional, both scalar.
			ArgumentInfo[] a = {
				new ArgumentInfo(ArgumentSections.Required | ArgumentSections.Scalar),
				new ArgumentInfo(ArgumentSections.Option | ArgumentSections.Scalar)
			};
			
			return new SMath.Manager.TermInfo(info.Text, info.Type, descriptionInCurrentLanguage, FunctionSections.math, true, a);
		}
		
		public bool ExpressionEvaluation(Term root, Term[][] args, ref SMath.Math.Store context, ref Term[] result)
		{			
			return true;
		}
		
		public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
		{
			// The numeric path always yields 0.
			result = 0;
			return true;
		}
	}
}

/*
 * Implements a one-argument worksheet function that, given text naming an existing folder, makes
 * that folder the process-wide working directory, and for any text argument returns the working
 * directory as quoted text. GetTermInfo supplies the localized description and the single required
 * scalar argument, ExpressionEvaluation does all the work, and NumericEvaluation leaves its result
 * untouched.
 */
using System;
using SMath.Manager;
using SMath.Math.Numeric;

namespace MathcadFileAccess.Functions
{
	public class CurrentDirectory : IFunction
	{
		private Term info;
		public static int[] Arguments = { 1 };
		
		public SMath.Manager.Term Info {
			get { return info; }
		}
		
		private KeyValueList<string, string> description = new KeyValueList<string, string> {
			{ "ENG", "Gets or sets the fully qualified path of the current working directory." },
			{ "RUS", "Возвращает или устанавливает полный путь до текущей рабочей директории." },
			{ "UKR", "Возвращает или устанавливает полный путь до текущей рабочей директории." },
			{ "BEL", "Возвращает или устанавливает полный путь до текущей рабочей директории." }
		};
		
		public CurrentDirectory(int childCount)
		{
			info = new Term("CurrentDirectory", TermType.Function, childCount);
		}
		
		public SMath.Manager.TermInfo GetTermInfo(string lang)
		{
			// English is the starting value, so a language with no entry still gets a description;
			// the loop replaces it on an exact key match, and with duplicate keys the last match
			// would win.
			string descriptionInCurrentLanguage = description.Find(x => x.Key.Equals("ENG")).Value;
			
			foreach (var item in description) {
				if (item.Key.Equals(lang)) {
					descriptionInCurrentLanguage = item.Value;
				}
			}
			
			return new SMath.Manager.TermInfo(info.Text,
			                                  info.Type,
			                                  descriptionInCurrentLanguage,
			                                  FunctionSections.math,
			                                  true, new ArgumentInfo[] {
			                                  	new ArgumentInfo(ArgumentSections.Required | ArgumentSections.Scalar)
			                                  });
		}
		
		public bool ExpressionEvaluation(Term root, Term[][] args, ref SMath.Math.Store context, ref Term[] result)
		{
			TDouble res;
			
			Term[] dirPathTerms = SMath.Math.Decision.Preprocessing(args[0], ref context);
			// The cast throws InvalidCastException if the evaluated value is not a TDouble, which
			// is the type that holds text here.
			var dirPath = (TDouble)SMath.Math.Numeric.Expression.Calculate(dirPathTerms, context).obj;
			
			if (dirPath.isText) {				
				// Text values carry their quote characters, so these are stripped first; a path to
				// a folder that does not exist leaves the directory unchanged, but the current one
				// is still returned.
				if (System.IO.Directory.Exists(dirPath.Text.Replace("\"", ""))) {
		        	Environment.CurrentDirectory = dirPath.Text.Replace("\"", "");
		        }				
				// A trailing backslash is appended, e.g. C:\Data comes back as "C:\Data\".
				res = new TDouble($"\"{Environment.CurrentDirectory}\\\""); 
			} else {
				// A numeric argument yields 0 and never touches the directory.
				res = 0;
			}
			
			result = res.ToTerms();
			
			return true;
		}
		
		public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
		{
			return true;
		}
	}
}

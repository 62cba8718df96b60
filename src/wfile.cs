/*
 * Writes a worksheet value to a text file so that rfile can read it back as an expression. The
 * value, folder and file name arguments are each preprocessed. The folder must already exist, and
 * both names must evaluate to text, with quote characters stripped. The value is converted to an
 * item and then to a string, which replaces any earlier file content. The function returns 1 on
 * success and 0 on any failure inside the try block.
 */
using System;
using System.IO;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Math.Symbolic;

namespace MathcadFileAccess.Functions
{
    public class wfile : IFunction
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
            { "ENG", "( value, path, filename ) Writes the expression to the file." },
            { "RUS", "( value, path, filename ) Записывает выражение в файл." },
            { "UKR", "( value, path, filename ) Записывает выражение в файл." },
            { "BEL", "( value, path, filename ) Записывает выражение в файл." },
        };
        public wfile(int childCount)
        {
            this.info = new Term(
                "wfile",
                TermType.Function,
                childCount);
        }

        public TermInfo GetTermInfo(string lang)
        {
            var desc = description.Find(x => x.Key.Equals("ENG")).Value;
            foreach (var item in description)
                if (item.Key.Equals(lang))
                    desc = item.Value;
            return new TermInfo(this.info.Text, this.info.Type, desc, 0, true, new ArgumentInfo[]{
                new ArgumentInfo(ArgumentSections.Value),
                new ArgumentInfo(ArgumentSections.String),
                new ArgumentInfo(ArgumentSections.String)
            });
        }
        public static int[] Arguments = { 3 };
        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // All three arguments are preprocessed before the try block, so errors raised here
            // propagate rather than becoming 0.
            var value = Decision.Preprocessing(args[0], ref context);
            var path = Decision.Preprocessing(args[1], ref context);
            var filename = Decision.Preprocessing(args[2], ref context);

            try
            {
                // Results that are not TDouble become null through the as casts, so the isText
                // check throws and the catch returns 0.
                var expressionPath = Expression.Calculate(path, context).obj as TDouble;
                var expressionFilename = Expression.Calculate(filename, context).obj as TDouble;

                if (expressionPath.isText)
                {
                    var p = expressionPath.Text.Replace("\"", "");
                    if (Directory.Exists(p))
                    {
                        if (expressionFilename.isText)
                        {

                            // The file itself need not exist because only the folder is checked,
                            // and Path.Combine lets an absolute file name override the folder.
                            var fullname = Path.Combine(p, expressionFilename.Text.Replace("\"", ""));

                            var term = Converter.ToMItem(value);

                            // File.WriteAllText creates the file or overwrites it completely.
                            File.WriteAllText(fullname, Converter.ToString(term));
                        }
                        else
                            throw new Exception("Third argument must be string.");
                    }
                    else
                        throw new Exception($"Path not exists: {expressionPath.Text}.");
                }
                else
                    throw new Exception("Second argument must be string.");

                // This is reached only when every check passed and the write returned.
                result = new Term[] { new Term("1", TermType.Value) };
            }
            catch
            {
                result = new Term[] { new Term("0", TermType.Value) };
            }

            return true;
        }

        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            return true;
        }
    }
}

/*
 * Reads the whole text of a file and turns it back into a worksheet expression, the counterpart of
 * the writer in wfile.cs. Two text arguments, a folder and a file name, are preprocessed,
 * evaluated, stripped of quotes and combined into one path. The folder and the file must both
 * exist. If they do not, or on any other failure inside the try block, the function yields 0
 * rather than an error.
 */
using System;
using System.IO;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Math.Symbolic;

namespace MathcadFileAccess.Functions
{
    public class rfile : IFunction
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
            { "ENG", "( path, filename ) Reads an expression from the file." },
            { "RUS", "( path, filename ) Читает выражение из файла." },
            { "UKR", "( path, filename ) Читает выражение из файла." },
            { "BEL", "( path, filename ) Читает выражение из файла." },
        };
        public rfile(int childCount)
        {
            this.info = new Term(
                "rfile",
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
                new ArgumentInfo(ArgumentSections.String),
                new ArgumentInfo(ArgumentSections.String)
            });
        }
        public static int[] Arguments = { 2 };
        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // Preprocessing happens outside the try block, so a failure here propagates instead of
            // producing 0.
            var path = Decision.Preprocessing(args[0], ref context);
            var filename = Decision.Preprocessing(args[1], ref context);

            try
            {
                // The as casts give null for results that are not TDouble; the isText access that
                // follows then throws and is caught, so such arguments also yield 0.
                var expressionPath = Expression.Calculate(path, context).obj as TDouble;
                var expressionFilename = Expression.Calculate(filename, context).obj as TDouble;

                if (expressionPath.isText)
                {
                    var p = expressionPath.Text.Replace("\"", "");
                    if (Directory.Exists(p))
                    {
                        if (expressionFilename.isText)
                        {
                         
                            // For example, folder d and name expr.txt give d\expr.txt; because of
                            // how Path.Combine works, an absolute file name replaces the folder.
                            var fullname = Path.Combine(p, expressionFilename.Text.Replace("\"", ""));

                            if (File.Exists(fullname))
                            {
                                // The entire file content is passed to Converter.ToMItem, and the
                                // resulting item is expanded into the term array returned to the
                                // worksheet.
                                result = Converter.ToMItem(File.ReadAllText(fullname))
                                    .ToTerms();
                            }
                            else
                                throw new Exception($"File not exists: {fullname}.");
                        }
                        else
                            throw new Exception("Second argument must be string.");
                    }
                    else
                        throw new Exception($"Path not exists: {expressionPath.Text}.");
                }
                else
                    throw new Exception("First argument must be string.");

            }
            catch
            {
                // Exception messages are discarded, and the caller sees only the single value 0.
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

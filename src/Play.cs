/*
 * Defines a one-argument operator that plays a sound file and then returns 1. The argument is
 * evaluated to text and stripped of quotes. A relative name is resolved against the saved
 * document's folder. The file must exist before it is loaded and played.
 */
using System;
using System.Linq;
using SMath.Math;
using SMath.Manager;
using SMath.Math.Numeric;
using System.IO;
using System.Media;

namespace MathcadFileAccess.Functions
{
    public class Play : IFunction
    {
        private Term info;
        public Term Info
        {
            get { return info; }
        }

        private KeyValueList<string, string> description = new KeyValueList<string, string>
        {
            { "ENG", "Play sound file." },
            { "RUS", "Проигрывает звуковой файл." },
            { "UKR", "Проигрывает звуковой файл." },
            { "BEL", "Проигрывает звуковой файл." }
        };

        public Play(int childCount)
        {
            info = new Term("Play", TermType.Operator, childCount);
        }

        public TermInfo GetTermInfo(string lang)
        {
            string description = this.description.Find(x => x.Key.Equals("ENG")).Value;
            foreach (var item in this.description) if (item.Key.Equals(lang)) description = item.Value;
            return new TermInfo(info.Text, info.Type, description, FunctionSections.None, true, new ArgumentInfo[] { 
                new ArgumentInfo(ArgumentSections.Last)
            });
        }

        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
        {
            // The argument is preprocessed and calculated in the current context before its type
            // is checked.
            Term[] term = Decision.Preprocessing(args[0], ref context);
            TDouble tn = (TDouble)Expression.Calculate(term, context).obj;
            if (!tn.isText) throw new ArgumentOutOfRangeException("First argument must be a string");
			// Every double quote is removed, not only the enclosing pair.
			string filename = tn.Text.Replace("\"", "");
			// If the document has no file name, a relative name stays as it is, so File.Exists
			// checks it against the process's working directory.
			if (!Path.IsPathRooted(filename) && !string.IsNullOrEmpty(context.FileName)) 
			{
				// For example, beep.wav next to C:\docs\calc.sm becomes C:\docs\beep.wav.
				filename = Path.Combine(Path.GetDirectoryName(context.FileName), filename);
			}
            if (!File.Exists(filename)) throw new Exception("File not found: " + filename);
            using var player = new System.Media.SoundPlayer() { SoundLocation = filename };
			player.Load();
			// PlaySync blocks evaluation until the sound ends. The using declaration disposes the
			// player when the method returns.
			player.PlaySync();
            // Failures are thrown above, so every successful call returns 1.
            result = new TNumber(1).obj.ToTerms();
            return true;
        }

        public bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
        {
            return true;
        }

        public static int[] Arguments = { 1 };
    }
}

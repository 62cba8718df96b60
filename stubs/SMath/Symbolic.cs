// A stand-in for the SMath Studio host's API (namespace SMath.Math.Symbolic): an expression and its
// text form, where a value is written as it is and a term with arguments as name(arg1,arg2,...).
using System;
using System.Collections.Generic;
using System.Linq;
using SMath.Manager;

namespace SMath.Math.Symbolic
{
    public class MItem
    {
        private readonly Term[] terms;

        internal MItem(Term[] terms)
        {
            this.terms = terms;
        }

        public Term[] ToTerms()
        {
            return terms;
        }
    }

    public static class Converter
    {
        public static MItem ToMItem(Term[] terms)
        {
            return new MItem(terms);
        }

        /// <summary>
        /// Parses the text form; malformed text throws.
        /// </summary>
        public static MItem ToMItem(string text)
        {
            var terms = new List<Term>();
            text = text.Trim();
            int position = 0;
            Parse(text, ref position, terms);
            if (position != text.Length) throw new FormatException("Unexpected text at " + position + ": " + text);
            return new MItem(terms.ToArray());
        }

        public static string ToString(MItem item)
        {
            var stack = new Stack<string>();
            foreach (Term term in item.ToTerms())
            {
                if (term.Type == TermType.Value)
                {
                    stack.Push(term.Text);
                    continue;
                }
                var args = new string[term.ArgsCount];
                for (int i = args.Length - 1; i >= 0; i--) args[i] = stack.Pop();
                stack.Push(term.Text + "(" + string.Join(",", args) + ")");
            }
            return stack.Single();
        }

        private static void Parse(string text, ref int position, List<Term> terms)
        {
            int start = position;
            bool quoted = false;
            while (position < text.Length && (quoted || "(),".IndexOf(text[position]) < 0))
            {
                if (text[position] == '"') quoted = !quoted;
                position++;
            }
            if (quoted) throw new FormatException("Unclosed double quote: " + text);
            string name = text.Substring(start, position - start).Trim();
            if (name.Length == 0) throw new FormatException("Missing value at " + start + ": " + text);
            if (position == text.Length || text[position] != '(')
            {
                terms.Add(new Term(name, TermType.Value));
                return;
            }
            int count = 0;
            do
            {
                position++;
                Parse(text, ref position, terms);
                count++;
            } while (position < text.Length && text[position] == ',');
            if (position == text.Length || text[position] != ')') throw new FormatException("Unclosed parenthesis: " + text);
            position++;
            terms.Add(new Term(name, TermType.Function, count));
        }
    }
}

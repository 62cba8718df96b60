// A stand-in for the SMath Studio host's API (namespace SMath.Math.Numeric): real numbers, texts
// and matrices, and the computation of postfix terms made of them.
using System;
using System.Collections.Generic;
using System.Globalization;
using SMath.Manager;

namespace SMath.Math.Numeric
{
    /// <summary>
    /// A computed value: a number, a text or a matrix.
    /// </summary>
    public abstract class NumericValue
    {
        public abstract double ToDouble();
        public abstract Term[] ToTerms();
    }

    /// <summary>
    /// A real number, or a text that keeps its double quotes.
    /// </summary>
    public class TDouble : NumericValue
    {
        private double value;

        public TDouble(string text)
        {
            Text = text;
            isText = true;
        }

        public TDouble(double value)
        {
            this.value = value;
            Text = value.ToString("R", CultureInfo.InvariantCulture);
        }

        public bool isText { get; private set; }
        public string Text { get; set; }

        public static implicit operator TDouble(double value)
        {
            return new TDouble(value);
        }

        public override double ToDouble()
        {
            if (isText) throw new InvalidCastException("A text is not a number: " + Text);
            return value;
        }

        public override Term[] ToTerms()
        {
            return new Term[] { new Term(Text, TermType.Value) };
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class TMatrix : NumericValue
    {
        public TNumber[,] unit;

        public TMatrix(TNumber[,] unit)
        {
            this.unit = unit;
        }

        public TNumber this[int row, int col]
        {
            get { return unit[row, col]; }
            set { unit[row, col] = value; }
        }

        public override double ToDouble()
        {
            throw new InvalidCastException("A matrix is not a number.");
        }

        /// <summary>
        /// The elements row by row, the row count, the column count, then mat.
        /// </summary>
        public override Term[] ToTerms()
        {
            var terms = new List<Term>();
            foreach (TNumber element in unit) terms.AddRange(element.obj.ToTerms());
            terms.AddRange(new TDouble(unit.GetLength(0)).ToTerms());
            terms.AddRange(new TDouble(unit.GetLength(1)).ToTerms());
            terms.Add(new Term("mat", TermType.Function, unit.Length + 2));
            return terms.ToArray();
        }
    }

    public class TNumber
    {
        public TNumber(double value) : this(new TDouble(value))
        {
        }

        public TNumber(double numerator, double denominator) : this(numerator / denominator)
        {
        }

        internal TNumber(NumericValue obj)
        {
            this.obj = obj;
        }

        public NumericValue obj { get; private set; }

        /// <summary>
        /// The real part: this stand-in has real numbers only.
        /// </summary>
        public TNumber Re()
        {
            return this;
        }

        public static implicit operator TNumber(double value)
        {
            return new TNumber(value);
        }

        public static implicit operator TNumber(TDouble value)
        {
            return new TNumber(value);
        }
    }

    public static class Expression
    {
        /// <summary>
        /// Computes postfix terms of numbers, texts in double quotes and matrices (mat).
        /// </summary>
        public static TNumber Calculate(Term[] terms, Store context)
        {
            var stack = new Stack<TNumber>();
            foreach (Term term in terms)
            {
                if (term.Type == TermType.Value)
                {
                    stack.Push(term.Text.StartsWith("\"")
                        ? new TDouble(term.Text)
                        : new TDouble(double.Parse(term.Text, NumberStyles.Float, CultureInfo.InvariantCulture)));
                }
                else if (term.Text == "mat" && term.ArgsCount >= 2)
                {
                    int cols = (int)stack.Pop().obj.ToDouble();
                    int rows = (int)stack.Pop().obj.ToDouble();
                    if (rows * cols != term.ArgsCount - 2) throw new ArgumentException("Wrong matrix size.");
                    var unit = new TNumber[rows, cols];
                    for (int i = unit.Length - 1; i >= 0; i--) unit[i / cols, i % cols] = stack.Pop();
                    stack.Push(new TNumber(new TMatrix(unit)));
                }
                else
                {
                    // Any term that is neither a value nor mat, such as an operator or another
                    // function, throws here in this stub, unlike SMath Studio's
                    // Expression.Calculate, which computes them.
                    throw new NotSupportedException("Cannot compute " + term.Text);
                }
            }
            if (stack.Count != 1) throw new ArgumentException("Not a single value.");
            return stack.Pop();
        }
    }
}

// A stand-in for the SMath Studio host's API (namespace SMath.Manager): only the members that the
// plug-in and the example call, so that the plug-in builds and runs without the host program.
using System;
using System.Globalization;
using SMath.Math.Numeric;

namespace SMath.Manager
{
    public enum TermType { Value, Function, Operator }

    /// <summary>
    /// One item of a postfix expression: it follows its ArgsCount arguments.
    /// </summary>
    public class Term
    {
        public Term(string text, TermType type) : this(text, type, 0)
        {
        }

        public Term(string text, TermType type, int argsCount)
        {
            Text = text;
            Type = type;
            ArgsCount = argsCount;
        }

        public string Text { get; private set; }
        public TermType Type { get; private set; }
        public int ArgsCount { get; private set; }
    }

    [Flags]
    public enum ArgumentSections
    {
        Required = 1, Option = 2, Scalar = 4, Real = 8, String = 16, Value = 32, Matrix = 64,
        AlwaysParenthesesAndComma = 128, Last = 256
    }

    public enum FunctionSections { None, math }

    public class ArgumentInfo
    {
        public ArgumentInfo(ArgumentSections sections)
        {
        }
    }

    /// <summary>
    /// What the host shows of a registered function: its name, type, description and arguments.
    /// </summary>
    public class TermInfo
    {
        public TermInfo(string text, TermType type, string description, FunctionSections sections, bool evaluate, params ArgumentInfo[] arguments)
        {
            Text = text;
            Type = type;
            Description = description;
            ArgsCount = arguments.Length;
        }

        public string Text { get; private set; }
        public TermType Type { get; private set; }
        public string Description { get; private set; }
        public int ArgsCount { get; private set; }
    }

    public static class GlobalParams
    {
        public static string CurLang3Letter
        {
            get { return CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName; }
        }
    }

    public interface IPlugin
    {
        void Initialize();
    }

    public interface IPluginHandleEvaluation : IPlugin
    {
        TermInfo[] TermsHandled { get; }
        bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result);
    }
}

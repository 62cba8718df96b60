// The host's part: registers the plug-in's functions and calls one from the command line.
//   Example.exe                        lists the registered functions
//   Example.exe WORKSHEET NAME ARG...  calls NAME in the worksheet WORKSHEET with the args in text form
using System;
using System.IO;
using System.Linq;
using MathcadFileAccess;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Math.Symbolic;

static class Program
{
    static int Main(string[] argv)
    {
        // UTF8Encoding(false) writes no byte order mark, so the output starts with the text
        // itself.
        Console.OutputEncoding = new System.Text.UTF8Encoding(false);
        var plugin = new Plugin();
        plugin.Initialize();
        if (argv.Length == 0)
        {
            foreach (TermInfo info in plugin.TermsHandled)
                Console.WriteLine("{0}({1}) - {2}", info.Text, info.ArgsCount, info.Description);
            return 0;
        }
        // With only a worksheet given, the name is empty and the expected count is -1, so nothing
        // matches; Math.Max then shows 0 arguments in the message instead of -1.
        string name = argv.Length > 1 ? argv[1] : "";
        // A registration matches only on both name and argument count. For example, "Example.exe
        // sheet.sm wfile 1 x y" looks up wfile with 3 arguments.
        TermInfo registered = plugin.TermsHandled.FirstOrDefault(t => t.Text == name && t.ArgsCount == argv.Length - 2);
        if (registered == null)
        {
            Console.WriteLine("{0} with {1} arguments is not registered.", name, Math.Max(argv.Length - 2, 0));
            return 2;
        }
        try
        {
            // The worksheet path is made absolute before it becomes the context the functions
            // receive.
            Store context = new ActionContext(Path.GetFullPath(argv[0]));
            // Each argument after the name is parsed from its text form into its own postfix Term
            // array.
            Term[][] args = argv.Skip(2).Select(text => Converter.ToMItem(text).ToTerms()).ToArray();
            var root = new Term(name, registered.Type, args.Length);
            Term[] result = null;
            // If the low-level step handles the call but leaves no result, the numeric step runs
            // instead, on arguments first evaluated to numbers in the same context.
            if (plugin.ExpressionEvaluation(root, args, ref context, ref result) && result == null)
            {
                TNumber number = null;
                plugin.NumericEvaluation(root, args.Select(a => Expression.Calculate(a, context)).ToArray(), ref number);
                result = number.obj.ToTerms();
            }
            // The result terms are printed in text form, for example mat(1,2,1,2).
            Console.WriteLine(Converter.ToString(Converter.ToMItem(result)));
            return 0;
        }
        catch (Exception e)
        {
            // Any failure prints only its message and exits with 1; an unregistered call exits
            // with 2 and success with 0.
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}

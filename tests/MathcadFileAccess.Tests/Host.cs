using System;
using System.IO;
using System.Linq;
using MathcadFileAccess;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Symbolic;
using Xunit;

namespace MathcadFileAccess.Tests
{
    /// <summary>
    /// A test whose worksheet lies in a new folder of its own, deleted after the test.
    /// </summary>
    public abstract class WorksheetTest : IDisposable
    {
        protected readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        protected string Sheet { get { return Path.Combine(folder, "sheet.sm"); } }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Calls the plug-in's functions as the example host does.
    /// </summary>
    static class Host
    {
        public static Plugin Start()
        {
            var plugin = new Plugin();
            plugin.Initialize();
            return plugin;
        }

        public static Term Root(Plugin plugin, string name, int argsCount)
        {
            TermInfo info = plugin.TermsHandled.Single(t => t.Text == name && t.ArgsCount == argsCount);
            return new Term(name, info.Type, argsCount);
        }

        /// <summary>
        /// Calls name with the arguments in text form in the worksheet, and gives the result's text form.
        /// </summary>
        public static string Call(string worksheet, string name, params string[] args)
        {
            Plugin plugin = Start();
            Store context = new ActionContext(worksheet);
            Term[] result = null;
            Assert.True(plugin.ExpressionEvaluation(Root(plugin, name, args.Length),
                args.Select(text => Converter.ToMItem(text).ToTerms()).ToArray(), ref context, ref result));
            return Converter.ToString(Converter.ToMItem(result));
        }
    }
}

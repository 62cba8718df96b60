/*
 * Checks the folder functions, whose text results end with a backslash. CurrentDirectory changes
 * the process's working directory, so the class joins the "Working directory" collection, which
 * xUnit does not run in parallel with others in that collection. The test also restores the old
 * directory afterwards.
 */
using System;
using System.IO;
using SMath.Math.Numeric;
using Xunit;

namespace MathcadFileAccess.Tests
{
    [Collection("Working directory")]
    public class FolderTests : WorksheetTest
    {
        [Fact]
        public void CurrentDirectory_sets_an_existing_folder_and_returns_the_current_one()
        {
            string old = Environment.CurrentDirectory;
            try
            {
                // Setting an existing folder returns that folder.
                Assert.Equal("\"" + folder + "\\\"", Host.Call(Sheet, "CurrentDirectory", "\"" + folder + "\""));
                Assert.Equal(folder, Environment.CurrentDirectory);
                // A missing folder leaves the directory as it is, and the current one is still
                // returned.
                Assert.Equal("\"" + folder + "\\\"", Host.Call(Sheet, "CurrentDirectory", "\"" + Path.Combine(folder, "missing") + "\""));
                // A number instead of a string gives 0.
                Assert.Equal("0", Host.Call(Sheet, "CurrentDirectory", "1"));
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
        }

        [Fact]
        public void DocumentDirectory_returns_the_worksheet_folder()
        {
            Assert.Equal("\"" + folder + "\\\"", Host.Call(Sheet, "DocumentDirectory", "0"));
        }

        [Fact]
        public void GetFolderPath_returns_the_special_folder_in_numeric_evaluation()
        {
            var plugin = Host.Start();
            TNumber result = null;
            // This calls the numeric path directly; 5 is the value of
            // Environment.SpecialFolder.Personal, and its path comes back quoted.
            Assert.True(plugin.NumericEvaluation(Host.Root(plugin, "GetFolderPath", 1), new TNumber[] { 5 }, ref result));
            Assert.Equal("\"" + Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\"", ((TDouble)result.obj).Text);
        }
    }
}

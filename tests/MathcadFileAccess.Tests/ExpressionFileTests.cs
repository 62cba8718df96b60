/*
 * Checks wfile and rfile, which take a folder and a file name. A matrix holding a quoted string
 * with a comma survives the round trip, wfile returns 1 on success, and a missing folder or file
 * gives 0 instead of an error.
 */
using System.IO;
using Xunit;

namespace MathcadFileAccess.Tests
{
    public class ExpressionFileTests : WorksheetTest
    {
        [Fact]
        public void A_matrix_written_by_wfile_is_read_back_by_rfile()
        {
            string matrix = "mat(1,\"a,b\",-2.5,4,2,2)";
            Assert.Equal("1", Host.Call(Sheet, "wfile", matrix, "\"" + folder + "\"", "\"m.txt\""));
            Assert.Equal(matrix, Host.Call(Sheet, "rfile", "\"" + folder + "\"", "\"m.txt\""));
        }

        [Fact]
        public void A_missing_folder_or_file_gives_zero()
        {
            string missing = "\"" + Path.Combine(folder, "missing") + "\"";
            Assert.Equal("0", Host.Call(Sheet, "wfile", "1", missing, "\"m.txt\""));
            Assert.Equal("0", Host.Call(Sheet, "rfile", missing, "\"m.txt\""));
            // The fresh test folder has no m.txt, so rfile gives 0.
            Assert.Equal("0", Host.Call(Sheet, "rfile", "\"" + folder + "\"", "\"m.txt\""));
        }
    }
}

/*
 * Checks that Initialize registers the thirteen expected name and argument-count pairs, and that
 * it picks each description by the current UI culture: Russian text under ru-RU, and English under
 * de-DE. The culture is restored in finally, so later tests run in their own.
 */
using System.Globalization;
using System.Linq;
using Xunit;

namespace MathcadFileAccess.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void Initialize_registers_each_function_with_the_description_in_the_ui_language()
        {
            CultureInfo old = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
                var terms = Host.Start().TermsHandled;
                var expected = new[] { "CurrentDirectory(1)", "DocumentDirectory(1)", "GetFolderPath(1)", "Play(1)",
                    "READ_BLUE(1)", "READ_GREEN(1)", "READ_IMAGE(1)", "READBIN(6)", "READRGB(1)", "READWAV(1)",
                    "rfile(2)", "wfile(3)", "WRITEBIN(4)" };
                // Both sides are sorted, so the order of registration does not affect the result.
                Assert.Equal(expected.OrderBy(s => s), terms.Select(t => t.Text + "(" + t.ArgsCount + ")").OrderBy(s => s));
                Assert.Equal("Проигрывает звуковой файл.", terms.Single(t => t.Text == "Play").Description);

                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                // A new plug-in is started because descriptions are fixed when Initialize runs,
                // under the culture then current.
                Assert.Equal("Play sound file.", Host.Start().TermsHandled.Single(t => t.Text == "Play").Description);
            }
            finally
            {
                CultureInfo.CurrentUICulture = old;
            }
        }
    }
}

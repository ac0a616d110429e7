/*
 * Tests argument parsing and value checks in Libs. A protocol argument is expected to be
 * URL-decoded and split into switches before '?', with quoted parts kept whole. Text after '?' is
 * expected to come back as the files string, and plain arguments pass through unchanged. The
 * SendTo case ties the batch template to that parser. CheckValue is expected to keep its fallback
 * whenever the text does not parse.
 */
using System.Text.RegularExpressions;
using ControlLibrary;
using Xunit;

namespace ControlLibrary.Tests
{
    public class LibsTests
    {
        private const string Protocol = "pdftools-args:";

        [Fact]
        public void PlainArgumentsPassThrough()
        {
            string[] args = { "/out", "C:\\My Pictures", "a.pdf" };
            Assert.Equal(args, Libs.ArgumentSplit(args, Protocol, out string files));
            Assert.Equal(string.Empty, files);
        }

        [Fact]
        public void ProtocolArgumentIsDecodedAndSplit()
        {
            // "PDFTools-Args:" differs in case from Protocol, so the prefix match must ignore
            // case. %20 and %22 decode to a space and a quote, which keeps the quoted folder path
            // as one argument.
            string[] args = { "PDFTools-Args:/ImageConv%20/out%20%22C:\\My%20Pictures%22?C:\\a%20b.png*C:\\c.png*" };
            Assert.Equal(new[] { "/ImageConv", "/out", "C:\\My Pictures" }, Libs.ArgumentSplit(args, Protocol, out string files));
            Assert.Equal("C:\\a b.png*C:\\c.png*", files);
        }

        /// <summary>
        /// The batch file that SendToFile writes for a packaged build starts the program in the
        /// form that ArgumentSplit reads, each file followed by '*' as App.OnStartup wants.
        /// </summary>
        [Fact]
        public void SendToBatchStartsTheFormArgumentSplitReads()
        {
            string batch = string.Format(Libs.SendToCmd, Protocol, "/jpg", "%PRM%");
            Assert.Contains("set PRM=%PRM%%~1*", batch);
            // Takes the quoted target of the batch's start command, then puts one file with its
            // trailing '*' where the batch would expand PRM.
            string started = Regex.Match(batch, "start \"\" \"([^\"]*)\"").Groups[1].Value.Replace("%PRM%", "C:\\a.pdf*");

            Assert.Equal(new[] { "/jpg" }, Libs.ArgumentSplit(new[] { started }, Protocol, out string files));
            Assert.Equal("C:\\a.pdf*", files);
        }

        [Fact]
        public void CheckValueKeepsTheFallbackForBadText()
        {
            // "x7" fails to parse and keeps 7, while "-1" parses. "yes" is not a bool, so true
            // stays. null keeps "-h", but an empty string is returned as it is.
            Assert.Equal(7, Libs.CheckValue("x7", 7));
            Assert.Equal(-1, Libs.CheckValue("-1", 7));
            Assert.True(Libs.CheckValue("yes", true));
            Assert.False(Libs.CheckValue("False", true));
            Assert.Equal("-h", Libs.CheckValue(null, "-h"));
            Assert.Equal(string.Empty, Libs.CheckValue(string.Empty, "-h"));
        }
    }
}

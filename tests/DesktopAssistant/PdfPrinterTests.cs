using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Garveno.DesktopAssistant.Utility;
using Xunit;

namespace Garveno.Tests.DesktopAssistant
{
    public class PdfPrinterTests
    {
        private const string OnePagePdf = "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n"
            + "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 283 142]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n";

        /// <summary>Prints a one-page PDF through the Ghostscript stand-in; answers the spooled pages' sizes.</summary>
        private static async Task<(int Width, int Height)[]> PrintAsync(string paperSize, int copies)
        {
            StandIns.Place(typeof(PdfPrinter), "GhostscriptPath", "gswin32c.exe");
            string spool = Path.Combine(Path.GetTempPath(), "garveno-spool-" + Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("GARVENO_PRINT_SPOOL", spool);
            string pdf = Path.Combine(spool, "label.pdf");
            Directory.CreateDirectory(spool);
            File.WriteAllText(pdf, OnePagePdf);

            var printer = new PdfPrinter { PrinterName = "Label Printer", PaperSize = paperSize, Copies = copies };
            Assert.True(await printer.PrintAsync(pdf));

            var pages = Directory.GetFiles(Path.Combine(spool, "Label Printer"), "*.png").OrderBy(f => f).Select(f =>
            {
                var header = File.ReadAllBytes(f).Skip(16).Take(8).ToArray();
                return ((header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3],
                        (header[4] << 24) | (header[5] << 16) | (header[6] << 8) | header[7]);
            }).ToArray();
            Directory.Delete(spool, true);
            return pages;
        }

        [Fact]
        public async Task PdfIsPrintedWithTheChosenCopies()
        {
            var pages = await PrintAsync("100mm,50mm", 3);
            Assert.Equal(3, pages.Length);
            Assert.All(pages, p => Assert.Equal((2834, 1417), p)); // 720 dpi
        }

        [Theory]
        [InlineData("4in, 2.5in", 2880, 1800)]
        [InlineData("384,192", 2880, 1440)]   // without unit: pixels of 96 dpi
        [InlineData("A4", 595, 842)]         // a named paper, at Ghostscript's 72 dpi
        public async Task PaperSizeWithAndWithoutUnits(string paperSize, int width, int height)
        {
            Assert.Equal(new[] { (width, height) }, await PrintAsync(paperSize, 1));
        }
    }
}

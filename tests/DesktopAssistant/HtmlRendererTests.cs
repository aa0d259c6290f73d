using System.IO;
using System.Text;
using System.Threading.Tasks;
using Garveno.DesktopAssistant;
using Xunit;

namespace Garveno.Tests.DesktopAssistant
{
    public class HtmlRendererTests
    {
        [Fact]
        public async Task PageIsExportedAsPdf()
        {
            StandIns.Place(typeof(HtmlRenderer), "PhantomjsPath", "phantomjs.exe");
            string dir = Path.Combine(Path.GetTempPath(), "garveno-export-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string page = Path.Combine(dir, "page.html");
            File.WriteAllText(page, "<html><body><h1>Label 42</h1></body></html>");
            string file = Path.Combine(dir, "out", "page.pdf");

            var renderer = new HtmlRenderer { SourceUrl = "file://" + page, PaperSize = "A4", Orientation = PaperOrientation.Landscape };
            Assert.True(await renderer.ExportAsync(new FileType("export", ".pdf", "application/octet-stream"), file));

            var head = new byte[4];
            using (var stream = File.OpenRead(file))
            {
                stream.Read(head, 0, 4);
            }
            Assert.Equal("%PDF", Encoding.ASCII.GetString(head));
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task PageThatFailsToLoadGivesNoFile()
        {
            StandIns.Place(typeof(HtmlRenderer), "PhantomjsPath", "phantomjs.exe");
            string dir = Path.Combine(Path.GetTempPath(), "garveno-export-" + Path.GetRandomFileName());
            var renderer = new HtmlRenderer { SourceUrl = "file://" + Path.Combine(dir, "missing.html"), DefaultOutputDirectory = dir };
            Assert.Null(await renderer.ExportAsync(new FileType("export", ".pdf", "application/pdf")));
            Assert.Empty(Directory.GetFiles(dir));
            Directory.Delete(dir, true);
        }
    }
}

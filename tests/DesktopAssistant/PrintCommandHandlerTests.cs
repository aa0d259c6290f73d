using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Garveno.DesktopAssistant;
using Garveno.DesktopAssistant.CommandHandlers;
using Garveno.DesktopAssistant.Dialogs;
using Xunit;

namespace Garveno.Tests.DesktopAssistant
{
    public class PrintCommandHandlerTests
    {
        [Fact]
        public void PrintOfAPageThatFailsToLoadClosesItsDialogs()
        {
            StandIns.Place(typeof(HtmlRenderer), "PhantomjsPath", "phantomjs.exe");
            string missing = Path.Combine(Path.GetTempPath(), "garveno-missing-" + Path.GetRandomFileName() + ".html");
            string json = "{\"Name\":\"label\",\"SourceUrl\":\"file://" + missing + "\",\"PrinterName\":\"Label Printer\",\"Copies\":1}";
            var thread = new Thread(() => new PrintCommandHandler().Execute(Convert.ToBase64String(Encoding.UTF8.GetBytes(json))))
            {
                IsBackground = true
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            SimplePrintDialog dialog = null;
            for (int i = 0; i < 300 && dialog == null; i++)
            {
                Thread.Sleep(100);
                dialog = Application.OpenForms.OfType<SimplePrintDialog>().FirstOrDefault(f => f.Visible);
            }
            Assert.NotNull(dialog);
            dialog.BeginInvoke(new Action(() => ((Button)dialog.AcceptButton).PerformClick()));
            Assert.True(thread.Join(60000));
        }
    }
}

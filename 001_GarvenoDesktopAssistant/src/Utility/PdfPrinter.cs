using Garveno.Client;
using static Garveno.Client.ILogExtensions;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Garveno.DesktopAssistant.Utility
{
    public class PdfPrinter
    {
        private static readonly string GhostscriptDirectory;

        private static readonly string GhostscriptPath;

        static PdfPrinter()
        {
            GhostscriptDirectory = Application.StartupPath;
            GhostscriptPath = Path.Combine(Application.StartupPath, "gswin32c.exe");

            if (!File.Exists(GhostscriptPath))
                Log.Default.Error($"Invalid ghostscript path \"{GhostscriptPath}\"");
        }

        #region Properties

        public bool Cancellable { get; set; } = true;

        public int Copies { get; set; } = 1;

        public string PaperSize { get; set; }

        public string PrinterName { get; set; }

        public PrintColorType ColorType { get; set; }

        #endregion

        #region Methods

        public async Task<bool> PrintAsync(string pdfFilename)
        {
            if (pdfFilename == null || !File.Exists(pdfFilename))
                throw new FileNotFoundException("Invalid PDF filename.");
            
            var sb = new StringBuilder();

            sb.Append(" -q -sDEVICE=mswinpr2 -dBATCH -dNOPAUSE");
            if (!Cancellable)
                sb.Append(" -dNoCancel");

            if (!string.IsNullOrWhiteSpace(PaperSize))
            {
                bool paperSizeApplied = false;
                if (PaperSize.Contains(","))
                {
                    var lengths = PaperSize.Split(',').Select(s => s.Trim()).ToArray();
                    if (lengths.Length == 2 && UnitConverter.TryParseGhostscriptLength(lengths[0], 720, out string width)
                        && UnitConverter.TryParseGhostscriptLength(lengths[1], 720, out string height))
                    {
                        sb.Append(" -r720");
                        sb.AppendFormat(" -g{0}x{1}", width, height);
                        paperSizeApplied = true;
                    }
                }

                if (!paperSizeApplied)
                    sb.Append(" -sPAPERSIZE=\"" + StripQuotes(PaperSize.ToLower()) + "\"");
            }

            if (Copies > 1)
                sb.Append(" -dNumCopies=" + Copies);

            sb.Append(" -sOutputFile=\"%printer%" + StripQuotes(PrinterName) + "\"");
            sb.Append(" \"" + pdfFilename + "\"");

            using var process = new Process
            {
                StartInfo = new ProcessStartInfo(GhostscriptPath)
                {
                    WorkingDirectory = GhostscriptDirectory,
                    Arguments = sb.ToString(),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                }
            };

            Log.Default.Information("Ghostscript > " + sb.ToString());
            process.Start();
            if (await process.WaitForExitAsync(60000))
                return true;

            process.Kill();
            throw new Exception("Print to printer time out.");
        }

        private static string StripQuotes(string value)
        {
            return value?.Replace("\"", string.Empty);
        }

        #endregion
    }
}

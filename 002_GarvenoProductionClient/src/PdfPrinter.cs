using Garveno.Client;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// Prints a PDF file to a Windows printer through Ghostscript (gswin32c.exe, device mswinpr2)
    /// found in the directory given to Initialize.
    /// </summary>
    public class PdfPrinter
    {
        private static readonly Regex LengthRegex = new Regex(@"^\s*([0-9]+(?:\.[0-9]+)?)\s*(in|mm|cm|px)?\s*$", RegexOptions.Compiled);

        private static string GhostscriptDirectory;

        private static string GhostscriptPath;

        /// <summary>
        /// An empty directory means the program's own directory.
        /// </summary>
        public static void Initialize(string ghostscriptDirectory)
        {
            GhostscriptDirectory = string.IsNullOrEmpty(ghostscriptDirectory) ? AppDomain.CurrentDomain.BaseDirectory : ghostscriptDirectory;
            GhostscriptPath = Path.Combine(GhostscriptDirectory, "gswin32c.exe");

            if (!File.Exists(GhostscriptPath))
                Log.Default.Error($"Invalid ghostscript path \"{GhostscriptPath}\"");
        }

        /// <summary>
        /// A paper name ("a4") or "width,height" with units in, mm, cm or px (the default).
        /// </summary>
        public string PaperSize { get; set; }

        public string PrinterName { get; set; }

        public async Task<bool> PrintAsync(string pdfFilename)
        {
            if (pdfFilename == null || !File.Exists(pdfFilename))
                throw new FileNotFoundException("Invalid PDF filename.");
            if (GhostscriptPath == null)
                Initialize(null);

            var sb = new StringBuilder();
            sb.Append(" -q -sDEVICE=mswinpr2 -dBATCH -dNOPAUSE -dNoCancel");

            if (!string.IsNullOrWhiteSpace(PaperSize))
            {
                var dimensions = PaperSize.Split(',');
                if (dimensions.Length == 2 && TryParseLength(dimensions[0], 720, out int width) && TryParseLength(dimensions[1], 720, out int height))
                    sb.AppendFormat(" -r720 -g{0}x{1}", width, height);
                else
                    sb.Append(" -sPAPERSIZE=\"" + StripQuotes(PaperSize.Trim().ToLower()) + "\"");
            }

            sb.Append(" -sOutputFile=\"%printer%" + StripQuotes(PrinterName) + "\"");
            sb.Append(" \"" + pdfFilename + "\"");

            var process = new Process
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
            {
                if (process.ExitCode != 0)
                    throw new Exception("Ghostscript failed with exit code " + process.ExitCode + ".");
                return true;
            }

            process.Kill();
            throw new Exception("Print to printer time out.");
        }

        /// <summary>
        /// Converts a length to device pixels at the given resolution.
        /// </summary>
        private static bool TryParseLength(string length, int pixelsPerInch, out int pixels)
        {
            pixels = 0;
            var match = LengthRegex.Match(length.ToLower());
            if (!match.Success)
                return false;
            var value = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            switch (match.Groups[2].Value)
            {
                case "in": pixels = (int)(value * pixelsPerInch); break;
                case "mm": pixels = (int)(value * pixelsPerInch / 25.4); break;
                case "cm": pixels = (int)(value * pixelsPerInch / 2.54); break;
                default: pixels = (int)(value * pixelsPerInch / 96); break;
            }
            return true;
        }

        private static string StripQuotes(string value)
        {
            return value?.Replace("\"", string.Empty);
        }
    }
}

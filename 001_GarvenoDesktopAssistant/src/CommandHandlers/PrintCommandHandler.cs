/*
 * Handles a print command whose argument is Base64-encoded JSON describing a print task, and
 * either exports the rendered page to a file or sends it to a printer. Execute decodes and
 * deserializes the task. If OutputType matches a supported extension, it routes to ExportFile;
 * otherwise it routes to Print. Both paths configure an HtmlRenderer from the task and run its
 * ExportAsync inside a LoadingDialog. The printing path first shows a SimplePrintDialog, whose
 * Print event renders a PDF, hands it to PdfPrinter, and then closes the print dialog. Exceptions
 * are shown through MessageDialog instead of propagating.
 */
using Garveno.Client;
using Garveno.DesktopAssistant.Dialogs;
using Garveno.DesktopAssistant.Utility;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Garveno.DesktopAssistant.CommandHandlers
{
    public class PrintCommandHandler : ICommandHandler
    {
        public string Name => "Print";
        /// <summary>
        /// Kept separately because the printing path renders to PDF whatever export type was
        /// requested.
        /// </summary>
        private static readonly FileType PdfFileType = new FileType("Portable Document Format", ".pdf", "application/pdf");
        /// <summary>
        /// Order matters: an entry's index plus one becomes the one-based SaveFileDialog
        /// FilterIndex.
        /// </summary>
        private static readonly FileType[] SupportedExportFileTypes = new FileType[] {
            PdfFileType,
            new FileType("Portable Network Graphics", ".png", "image/png"),
            new FileType("Joint Photographic Experts Group", new [] {".jpg", ".jpeg"}, "image/jpeg"),
            new FileType("Windows Bitmap", ".bmp", "image/bmp"),
            new FileType("Graphic Interchange Format", ".gif", "image/gif"),
        };

        public void Execute(string args)
        {
            // Null or empty arguments return silently, with no dialog.
            if (string.IsNullOrEmpty(args))
                return;

            PrintTask printTask = null;
            try
            {
                // The decoded text must be JSON for a PrintTask; a null deserialization result
                // leads to no action.
                var json = StringHelper.DecodeBase64(args);
                printTask = Newtonsoft.Json.JsonConvert.DeserializeObject<PrintTask>(json);
                if (printTask != null)
                {
                    if (!string.IsNullOrEmpty(printTask.OutputType))
                    {
                        // OutputType is given without its dot and compared case-insensitively, so
                        // "JPEG" matches the .jpeg entry; an unknown type falls through to
                        // printing.
                        var fileType = SupportedExportFileTypes.FirstOrDefault(ft => ft.Extensions.Contains("." + printTask.OutputType, StringComparer.OrdinalIgnoreCase));
                        if (fileType != null)
                        {
                            ExportFile(printTask, fileType);
                            return;
                        }
                    }

                    // Reached when OutputType is empty or is not a supported extension.
                    Print(printTask);
                }
            }
            catch (Exception ex)
            {
                // Failures in decoding, deserializing or either path are reported to the user
                // rather than thrown to the caller.
                MessageDialog.Exception(ex);
            }
        }

        private void ExportFile(PrintTask args, FileType fileType)
        {

            // Each filter entry looks like "Joint Photographic Experts Group
            // (*.jpg;*.jpeg)|*.jpg;*.jpeg", and entries are joined with "|"; the matched type is
            // preselected.
            var saveFileDlg = new SaveFileDialog
            {
                Filter = string.Join("|", SupportedExportFileTypes.Select(ft => ft.Name + " (" + string.Join(";", ft.Extensions.Select(et => $"*{et}")) + ")|" + string.Join(";", ft.Extensions.Select(et => $"*{et}")))),
                FilterIndex = Array.IndexOf(SupportedExportFileTypes, fileType) + 1
            };

            if (saveFileDlg.ShowDialog() == DialogResult.OK)
            {
                var filename = saveFileDlg.FileName;
                // Unlike the print path, no Timestamp or AllowCache is set, so export does not use
                // the caching inputs.
                HtmlRenderer htmlRenderer = new HtmlRenderer
                {
                    ViewPortSize = Screen.PrimaryScreen.WorkingArea.Size,
                    SourceUrl = args.SourceUrl,
                    Margin = args.Margin,
                    Orientation = args.Orientation,
                    AuthenticationToken = args.AuthenticationToken,
                    PaperSize = args.PaperSize
                };

                var dialog = new LoadingDialog
                {
                    Text = $"{Lang.Current.GetText("Export")} - {args.Title}",
                    Message = Lang.Current.GetTextWithEllipsis("Loading Data"),
                    TopMost = true
                };

                // The callback closes the loading dialog. The task is marked Succeeded and the
                // file opened only when export returned true and the dialog was not cancelled.
                dialog.RunTask(htmlRenderer.ExportAsync(fileType, filename), result =>
                {
                    dialog.TryClose();
                    if (result && !dialog.IsCancelled)
                    {
                        args.Status = PrintTaskStatus.Succeeded;
                        FileHelper.OpenFile(filename);
                    }
                });

                // ShowDialog is modal, so Dispose runs only after the dialog has closed, for
                // example through the callback's TryClose.
                dialog.ShowDialog();
                dialog.Dispose();
            }
            saveFileDlg.Dispose();
        }

        private void Print(PrintTask args)
        {
            try
            {
                var printDialog = new SimplePrintDialog
                {
                    PrintSettings = args,
                    StartPosition = FormStartPosition.CenterParent,
                    PrintName = args.Name
                };

                // Rendering is deferred until the dialog raises Print. PrintSettings is this same
                // task object, so any values the dialog sets on it are the ones the overload below
                // prints with.
                printDialog.Print += (sender, e) =>
                {
                    Print(printDialog, args);
                };

                printDialog.ShowDialog();
                printDialog.Dispose();
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(ex);
            }
        }

        /// <summary>
        /// Renders the page to PDF and prints it while showing a loading dialog owned by the print
        /// dialog.
        /// </summary>
        private void Print(SimplePrintDialog printDialog, PrintTask args)
        {
            // Timestamp combines the task name and timestamp, and AllowCache is passed through, so
            // the renderer may reuse a cached PDF; InCache is checked before any deletion.
            HtmlRenderer htmlRenderer = new HtmlRenderer
            {
                ViewPortSize = Screen.PrimaryScreen.WorkingArea.Size,
                SourceUrl = args.SourceUrl,
                Timestamp = args.Name + "_" + args.Timestamp,
                AllowCache = args.AllowCache,
                Margin = args.Margin,
                Orientation = args.Orientation,
                AuthenticationToken = args.AuthenticationToken,
                PaperSize = args.PaperSize
            };

            var loadingDialog = new LoadingDialog
            {
                Text = $"{Lang.Current.GetText("Print")} - {args.Title}",
                Message = Lang.Current.GetTextWithEllipsis("Loading Data"),
                StartPosition = FormStartPosition.CenterParent
            };

            // Starting the render on Load ties it to the dialog actually being shown.
            loadingDialog.Load += (sender, e) =>
                {
                    loadingDialog.RunTask(htmlRenderer.ExportAsync(PdfFileType), async pdf =>
                    {
                        // A cancelled, empty or missing output skips printing but still reaches
                        // the close below.
                        if (!loadingDialog.IsCancelled && !string.IsNullOrEmpty(pdf) && File.Exists(pdf))
                        {
                            try
                            {
                                loadingDialog.Message = Lang.Current.GetText("Printing");
                                loadingDialog.Activate();

                                var pdfPrinter = new PdfPrinter
                                {
                                    PaperSize = args.PaperSize,
                                    PrinterName = args.PrinterName,
                                    Copies = args.Copies,
                                    ColorType = args.ColorType
                                };

                                if (await pdfPrinter.PrintAsync(pdf))
                                {
                                    loadingDialog.Message = Lang.Current.GetText("Print Completed");
                                    // A PDF the renderer reports as cached is kept; only uncached
                                    // output is deleted after a successful print.
                                    if (!htmlRenderer.InCache)
                                    {
                                        FileHelper.TryDeleteFile(pdf);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Print errors are reported here so the loading dialog still
                                // closes afterward.
                                MessageDialog.Exception(ex);
                            }
                        }

                        loadingDialog.TryClose();
                    });
                };

            // Modal and owned by the print dialog; once it closes, the print dialog is closed too,
            // so one Print event completes the whole flow.
            loadingDialog.ShowDialog(printDialog);
            loadingDialog.Dispose();
            printDialog.TryClose();
        }
    }
}

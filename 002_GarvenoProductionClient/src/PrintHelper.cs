/*
 * Turns print requests for a fixed set of document types into print jobs, downloads each job's PDF
 * from the server, and sends it to a local printer. The Print overloads build a query string from
 * a code, an id or a list of ids and hand it to PrintQuery. PrintQuery checks the type, the
 * printer (taken from settings when not given) and a matching print template before building the
 * job URL. AddPrintJob moves to the object's dispatcher thread, records the job in PrintJobs and
 * storage, and PrintJobAsync then checks the queue, writes the PDF to a temp file, prints it and
 * saves the final status. InitializeAsync must run first to load templates; until then every
 * request ends in an "unsupported" toast.
 */
using Garveno.Client;
using Garveno.ProductionClient.LocalStorage;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using PrintJobStatus = Garveno.ProductionClient.Models.PrintJobStatus;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// Being a DependencyObject gives a bindable LastJob and a Dispatcher bound to the thread that
    /// created Default.
    /// </summary>
    public class PrintHelper : DependencyObject
    {
        /// <summary>
        /// Holds standby, generating and failed jobs; finished jobs are removed, failed ones stay
        /// for PrintAgain.
        /// </summary>
        public ObservableCollection<PrintJob> PrintJobs { get; private set; } = new ObservableCollection<PrintJob>();
        // 可打印的单据类型
        private static readonly string[] SupportedDocumentTypes = new string[]
        {
            "BoxTag",
            "QCTag",
            "QCResult",
            "ProductStockIn",
            "ProductionMaterialReturn",
            "MaterialScrapTag",
            "MaterialSupplementTag",
            "KeyMaterialToQCTag",  // 物料报检单
        };

        // 打印模板
        public List<PrintTemplate> PrintTemplates { get; private set; } = new List<PrintTemplate>();

        /// <summary>
        /// Private, so Default is the only instance; the handler keeps LastJob in step with
        /// PrintJobs.
        /// </summary>
        private PrintHelper()
        {
            this.PrintJobs.CollectionChanged += PrintJobs_CollectionChanged;
        }

        /// <summary>
        /// The newest job by CreateTime still in PrintJobs, or null when the list is empty.
        /// </summary>
        public PrintJob LastJob
        {
            get { return (PrintJob)GetValue(LastJobProperty); }
            set { SetValue(LastJobProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so its default value is null.
        /// </summary>
        public static readonly DependencyProperty LastJobProperty =
            DependencyProperty.Register("LastJob", typeof(PrintJob), typeof(PrintHelper));

        /// <summary>
        /// Created during type initialization, so its Dispatcher is the thread that first touched
        /// PrintHelper.
        /// </summary>
        public static readonly PrintHelper Default = new PrintHelper();

        public IEnumerable<PrintTemplate> SupportedPrintTemplates
        {
            get
            {
                // Evaluated lazily, so each enumeration reflects the current PrintTemplates; codes
                // match the whitelist case-insensitively.
                return this.PrintTemplates.Where((pt) => SupportedDocumentTypes.Contains(pt.Code, StringComparer.OrdinalIgnoreCase));
            }
        }

        public async Task InitializeAsync()
        {
            // Old cached PDFs are removed before any new job can write there.
            this.ClearLocalCache();
            var printTemplates = await PrintTemplateHelper.GetListAsync();
            // A null result keeps the previous templates, while an empty list clears them.
            if (printTemplates != null)
            {
                this.PrintTemplates.Clear();
                this.PrintTemplates.AddRange(printTemplates);
            }
        }

        /// <summary>
        /// 通过查询打印一个单据，本地打印服务实现数据的获得、生成PDF及打印。
        /// </summary>
        /// <param name="documentType">文档类型</param>
        /// <param name="subject">单据号或标题</param>
        /// <param name="query">查询</param>
        public void PrintQuery(string documentType, string subject, string query)
        {
            // An unsupported type throws, whereas the other failures below only raise a toast.
            if (!SupportedDocumentTypes.Contains(documentType, StringComparer.OrdinalIgnoreCase))
            {
                throw new Exception("Unspported Document Type " + documentType + ".");
            }

            // The printer is looked up per document type, e.g. "BoxTag" reads the setting
            // "Print_BoxTag_PrinterName".
            string printerName = Settings.Default.Get("Print_" + documentType + "_PrinterName");
            if (string.IsNullOrEmpty(printerName))
            {
                string message =string.Format("{0} - {1}", Lang.Current.GetText("The printer is not configured."), Lang.Current.GetText(documentType));
                MessageHost.Default.AddMessage(MessageLevel.Error, null, "Print", message, "The printer is not configured.", MessageBehaviour.Toast);
                return;
            }
            // The four-argument overload repeats the type check before using the printer name.
            this.PrintQuery(documentType, subject, query, printerName);
            return;
        }

        /// <summary>
        /// 通过查询打印一个单据，本地打印服务实现数据的获得、生成PDF及打印。
        /// </summary>
        /// <param name="documentType">文档类型</param>
        /// <param name="subject">单据号或标题</param>
        /// <param name="query">查询</param>
        /// <param name="printerName">打印机名称</param>
        public void PrintQuery(string documentType, string subject, string query, string printerName)
        {
            if (!SupportedDocumentTypes.Contains(documentType, StringComparer.OrdinalIgnoreCase))
            {
                throw new Exception("Unspported Document Type " + documentType + ".");
            }
            if (string.IsNullOrEmpty(printerName))
            {
                // Uses the short AddMessage overload, so documentType becomes the title and the
                // error text the body.
                MessageHost.Default.AddMessage(MessageLevel.Error, documentType, "Invalid Printer Name.", MessageBehaviour.Toast);
                return;
            }

            // The first template whose Code equals the type, ignoring case, supplies the URL.
            var pt = this.PrintTemplates.FirstOrDefault((t) => string.Equals(t.Code, documentType, StringComparison.OrdinalIgnoreCase));
            if (pt != null)
            {
                if (string.IsNullOrEmpty(pt.Url))
                {
                    MessageHost.Default.AddMessage(MessageLevel.Error, documentType, "Invalid Print Template Url.", MessageBehaviour.Toast);
                    return;
                }

                // The query is joined onto the template URL, so the server builds the document
                // from these parameters.
                string url = RestClient.AppendParamsToUrl(pt.Url, query);

                // The finished URL and printer are kept on the job so PrintAgain can repeat it
                // without the template.
                PrintJob job = new PrintJob
                {
                    DocumentType = documentType,
                    Subject = subject,
                    Status = PrintJobStatus.Standby,
                    PrinterName = printerName,
                    Url = url,
                    CreateTime = DateTime.Now
                };

                this.AddPrintJob(job);
                return;
            }

            // Reached when no template is loaded for the type, for example before InitializeAsync
            // has run.
            MessageHost.Default.AddMessage(MessageLevel.Error, documentType, "Unsupported Print Document Type.", MessageBehaviour.Toast);
        }

        /// <summary>
        /// 通过单据编号打印一个单据，本地打印服务实现数据的获得、生成PDF及打印。
        /// </summary>
        /// <param name="documentType"></param>
        /// <param name="entityCode"></param>
        public void Print(string documentType, string entityCode)
        {
            // The code is escaped so characters like & do not split the query, e.g. "A&B" gives
            // "code=A%26B&exportpdf=true".
            this.PrintQuery(documentType, entityCode, "code=" + Uri.EscapeDataString(entityCode) + "&exportpdf=true");
        }
        /// <summary>
        /// 通过单据编号打印一个单据，本地打印服务实现数据的获得、生成PDF及打印。
        /// </summary>
        /// <param name="documentType"></param>
        /// <param name="entityCode"></param>
        public void Print(string documentType, string entityCode, string printerName)
        {
            this.PrintQuery(documentType, entityCode, "code=" + Uri.EscapeDataString(entityCode) + "&exportpdf=true", printerName);
        }

        /// <summary>
        /// 通过一组Id打印多个单据，这些单据作为第一个单据的附件。
        /// </summary>
        /// <param name="documentType"></param>
        /// <param name="subject"></param>
        /// <param name="ids"></param>
        public void Print(string documentType, string subject, IEnumerable<int> ids)
        {
            // All ids go into one query, so the whole set becomes a single job under one subject.
            this.PrintQuery(documentType, subject, "ids=" + StringHelper.JoinArray(ids) + "&exportpdf=true");
        }


        /// <summary>
        /// 通过一组Id打印多个单据，这些单据作为第一个单据的附件。
        /// </summary>
        /// <param name="documentType"></param>
        /// <param name="subject"></param>
        /// <param name="ids"></param>
        public void Print(string documentType, string subject, IEnumerable<int> ids, string printerName)
        {
            this.PrintQuery(documentType, subject, "ids=" + StringHelper.JoinArray(ids) + "&exportpdf=true", printerName);
        }

        /// <summary>
        /// 通过单据Id打印单据，本地打印服务实现数据的获得、生成PDF及打印。
        /// </summary>
        /// <param name="documentType"></param>
        /// <param name="subject"></param>
        /// <param name="id"></param>
        public void Print(string documentType, string subject, int id)
        {
            // For id 42 the query is "id=42&exportpdf=true".
            this.PrintQuery(documentType, subject, string.Format("id={0}&exportpdf=true", id));
        }

        /// <summary>
        /// 通过单据Id打印单据，本地打印服务实现数据的获得、生成PDF及打印。
        /// </summary>
        /// <param name="documentType"></param>
        /// <param name="subject"></param>
        /// <param name="id"></param>
        public void Print(string documentType, string subject, int id, string printerName)
        {
            this.PrintQuery(documentType, subject, string.Format("id={0}&exportpdf=true", id), printerName);
        }
        /// <summary>
        /// Prints the box tags of each pallet's boxes, one job per pallet; errors become toasts.
        /// </summary>
        public async void PrintPallet(IEnumerable<Pallet> pallets)
        {
            // Pallets are handled one after another, each awaited; async void means the caller
            // returns at the first await, and a failing pallet does not stop the rest.
            foreach (var pallet in pallets)
            {
                try
                {
                    var boxes = await ProductionUnitHelper.GetPalletBoxesAsync(pallet.Id);
                    // A pallet with no boxes prints nothing and raises no message; the pallet code
                    // becomes the job subject.
                    if (boxes != null && boxes.Any())
                        this.Print("BoxTag", pallet.Code, boxes.Select(b => b.Id));
                }
                catch (Exception ex)
                {
                    MessageHost.Default.AddMessage(ex, MessageBehaviour.Toast);
                }
            }
        }

        /// <summary>
        /// 重新打印
        /// </summary>
        /// <param name="job"></param>
        public void PrintAgain(PrintJob job)
        {
            // A fresh Standby copy with a new time; the old job is left unchanged.
            PrintJob newJob = new PrintJob
            {
                DocumentType = job.DocumentType,
                Subject = job.Subject,
                Status = PrintJobStatus.Standby,
                PrinterName = job.PrinterName,
                Url = job.Url,
                CreateTime = DateTime.Now
            };
            // Checked here so an empty name gives a toast instead of the exception PrintJobAsync
            // would throw.
            if (string.IsNullOrEmpty(newJob.PrinterName))
            {
                Toast.Default.Error("Invalid Printer Name.", newJob.DocumentType);
                return;
            }

            this.AddPrintJob(newJob);
        }

        private async void AddPrintJob(PrintJob job)
        {
            // PrintJobs and LastJob belong to the dispatcher thread; Invoke blocks the caller
            // until the queued call reaches its first await.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.AddPrintJob(job);
                }, DispatcherPriority.Background);

                return;
            }
            try
            {
                // Added before saving so the list and LastJob update at once.
                this.PrintJobs.Add(job);
                await PrintJobDataTable.Default.SaveAsync(job);
                // Exceptions PrintJobAsync throws before its inner try (bad printer name, missing
                // queue, printer state) come here as a dialog and leave the job's status as it
                // was.
                await this.PrintJobAsync(job);
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(ex, "AddPrintJob");
            }
        }

        private async Task PrintJobAsync(PrintJob job)
        {
            if (string.IsNullOrEmpty(job.PrinterName))
            {
                throw new Exception("Invalid Printer Name.");
            }
            if (!string.IsNullOrEmpty(job.Url))
            {
                using LocalPrintServer printServer = new LocalPrintServer();
                using PrintQueue printQueueToWriteTo = printServer.GetPrintQueue(job.PrinterName);
                if (printQueueToWriteTo == null)
                {
                    throw new Exception("Invalid Printer Name.");
                }

                // An offline, unavailable or failing printer stops the job before anything is
                // downloaded.
                if (!this.CheckPrinterIsOK(printQueueToWriteTo, out string errorMessage))
                {
                    throw new Exception(errorMessage);
                }
                try
                {
                    // Saving the Generating status lets stored job lists show that work has
                    // started.
                    job.Status = PrintJobStatus.Generating;
                    await PrintJobDataTable.Default.SaveAsync(job);
                    // Each job gets its own file, so concurrent jobs never write to the same path.
                    string tempfile = NewTempFileName();
                    using (var res = await AppStatus.Default.Rest.GetStreamAsync(job.Url, true))
                    {
                        using (FileStream ws = new FileStream(tempfile, FileMode.Create, FileAccess.Write))
                        {
                            await res.Stream.CopyToAsync(ws);
                            ws.Close();
                        }
                    }
                    if (File.Exists(tempfile))
                    {
                        PdfPrinter printer = new PdfPrinter
                        {
                            PrinterName = job.PrinterName,
                        };

                        var pt = this.PrintTemplates.FirstOrDefault((t) => string.Equals(t.Code, job.DocumentType, StringComparison.OrdinalIgnoreCase));
                        if (pt != null)
                        {
                            // Without a template the printer keeps its own default paper size.
                            printer.PaperSize = pt.PaperSize;
                        }
                        await printer.PrintAsync(tempfile);

                        // Removing finished jobs makes LastJob move to the newest job still
                        // pending or failed; the temp PDF stays until ClearLocalCache.
                        job.Status = PrintJobStatus.Finished;
                        if (this.PrintJobs.Contains(job))
                        {
                            this.PrintJobs.Remove(job);
                        }
                    }
                    else
                    {
                        throw new Exception("Generate PDF file failed.");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in download, writing or printing is stored on the job rather
                    // than rethrown, and the job stays in PrintJobs.
                    job.Status = PrintJobStatus.Failed;
                    job.ErrorMessage = ex.Message;
                }
            }
            else
            {
                job.Status = PrintJobStatus.Failed;
                job.ErrorMessage = "Invalid URL.";
            }

            // Saves the final Finished or Failed status for every path that reaches here.
            await PrintJobDataTable.Default.SaveAsync(job);
        }

        /// <summary>
        /// 检查打印机的状态。
        /// </summary>
        /// <param name="printQueue"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool CheckPrinterIsOK(PrintQueue printQueue, out string errorMessage)
        {
            // Stays null when the printer passes all three checks.
            errorMessage = null;

            // Checks run in this order, so an offline printer that is also in error reports only
            // that it is offline.
            if (printQueue.IsOffline)
            {
                errorMessage = "This printer is offline.";
                return false;
            }
            if (printQueue.IsNotAvailable)
            {
                errorMessage = "This printer is not available.";
                return false;
            }
            if (printQueue.IsInError)
            {
                errorMessage = "This printer is in error.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 创建一个临时文件名。
        /// </summary>
        /// <returns></returns>
        private static string NewTempFileName()
        {
            // A fixed folder under the user's temp path, shared by NewTempFileName and
            // ClearLocalCache.
            string folder = Path.Combine(System.IO.Path.GetTempPath(), "GarvenoPrintCache");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // The "N" format gives 32 hex digits without hyphens, so names are unique and
            // path-safe.
            return Path.Combine(folder, System.Guid.NewGuid().ToString("N") + ".pdf");
        }

        /// <summary>
        /// 清除打印缓存。
        /// </summary>
        public void ClearLocalCache()
        {
            string folder = Path.Combine(System.IO.Path.GetTempPath(), "GarvenoPrintCache");
            if (!Directory.Exists(folder))
            {
                return;
            }
            // Only top-level .pdf files are removed; the folder itself is kept.
            foreach (var file in Directory.GetFiles(folder, "*.pdf"))
            {
                FileHelper.TryDeleteFile(file);
            }
        }

        private void PrintJobs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Recomputed over all jobs on every change; among equal times the stable sort keeps
            // the earliest added.
            this.LastJob = this.PrintJobs.OrderByDescending((jb) => jb.CreateTime).FirstOrDefault();
        }
    }
}

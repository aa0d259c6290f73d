/*
 * Reprints a scanned code with a chosen print template. While the window is loaded it listens for
 * barcode scans and stores the parsed code in the bindable Code property. The print command takes
 * a PrintTemplate as its parameter and sends the template code and Code to the printer saved for
 * that template. If no printer is saved, it asks the user for one first. A successful print closes
 * the dialog with DialogResult true.
 */
using Garveno.Client;
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Garveno.ProductionClient.Dialogs
{
    /// <summary>
    /// Interaction logic for ManualPrintAgainDialog.xaml
    /// </summary>
    public partial class ManualPrintAgainDialog : Window
    {
        /// <summary>
        /// Dependency property backing Code, so a scan updates any XAML binding on it.
        /// </summary>
        public static readonly DependencyProperty CodeProperty = DependencyProperty.Register("Code", typeof(string), typeof(ManualPrintAgainDialog));

        public List<OptionItem> PrintActions { get; private set; } = new List<OptionItem>();

        public ManualPrintAgainDialog()
        {
            InitializeComponent();
            // The barcode monitor is registered on Loaded and removed on Unloaded, so scans only
            // reach this dialog while it is on screen.
            Loaded += ManualPrintAgainDialog_Loaded;
            Unloaded += ManualPrintAgainDialog_Unloaded;
        }

        public string Code
        {
            get
            {
                return (string)this.GetValue(CodeProperty);
            }
            set
            {
                this.SetValue(CodeProperty, value);
            }
        }

        private void ManualPrintAgainDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.UnregisterBarcodeMonitor(OnBarcodeInput);
        }

        private void ManualPrintAgainDialog_Loaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.RegisterBarcodeMonitor(OnBarcodeInput, false);
        }

        private bool OnBarcodeInput(string barcode)
        {
            if (!CheckAccess())
            {
                // Scans may arrive on another thread, so the call is rerun on the UI thread and
                // its bool result is passed back; any non-bool result counts as false.
                return Dispatcher.Invoke(new Func<string, bool>(OnBarcodeInput), System.Windows.Threading.DispatcherPriority.Background, barcode) is bool result && result;
            }

            if (IsLoaded && !string.IsNullOrEmpty(barcode))
            {
                // Only the parsed code is kept; the prefix output is discarded.
                Code = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out _);

                return true;
            }

            return false;
        }

        private void Print_Exeucted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is PrintTemplate printTemplate && !string.IsNullOrEmpty(Code))
            {
                // The printer is stored per template, e.g. template code "A" uses the key
                // "Print_A_PrinterName".
                var settingsKey = $"Print_{printTemplate.Code}_PrinterName";
                var printer = Settings.Default.Get<string>(settingsKey, null);
                if (!string.IsNullOrEmpty(printer))
                {
                    PrintHelper.Default.Print(printTemplate.Code, Code, printer);
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    var printDialog = new PrintDialog();
                    // If the user cancels or picks no queue, nothing is saved or printed and the
                    // dialog stays open.
                    if (printDialog.ShowDialog() == true && printDialog.PrintQueue != null)
                    {
                        printer = printDialog.PrintQueue.Name;
                        // The choice is saved before printing, so later prints with this template
                        // skip the printer dialog.
                        Settings.Default.Set(settingsKey, printer);
                        PrintHelper.Default.Print(printTemplate.Code, Code, printer);
                        this.DialogResult = true;
                        Close();
                    }
                }
            }
        }

        private void Close_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Lets the user choose an installed printer for each supported print template and stores the
 * choices as application settings. OnInitialized lists the installed printer names and builds one
 * row per template, sorted by template name and pre-filled from its stored setting. The OK command
 * writes every row back, saves once and closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.Client;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// ConfigurePrinterBox.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigurePrinterBox : UserControl
    {
        public ConfigurePrinterBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both lists are built once in OnInitialized and never refreshed, so printers installed
        /// while the popup is open do not appear.
        /// </summary>
        public List<PrinterItem> PrinterItems { get; private set; }

        public List<string> LocalPrinters { get; private set; }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            LocalPrinters = PrinterSettings.InstalledPrinters.OfType<string>().ToList();
            // Each row's setting key is "Print_" + code + "_PrinterName", so template code A1 is
            // read from, and later written to, "Print_A1_PrinterName".
            PrinterItems = PrintHelper.Default.SupportedPrintTemplates.OrderBy(pt => pt.Name)
                .Select(pt => new PrinterItem
                {
                    Code = pt.Code,
                    Name = pt.Name,
                    SettingName = "Print_" + pt.Code + "_PrinterName",
                    PrinterName = Settings.Default.Get<string>("Print_" + pt.Code + "_PrinterName"),
                })
                .ToList();
        }

        #region private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Every row is written back as it stands, including rows whose PrinterName was
                // never chosen.
                foreach (var item in PrinterItems)
                    Settings.Default.Set(item.SettingName, item.PrinterName);
                Settings.Default.Save();

                AppStatus.Default.ClosePopup(this);
            }
            catch (System.Exception ex)
            {
                // If writing or saving throws, the popup stays open and the error is shown.
                MessageDialog.Exception(this, ex);
            }
        }
        #endregion private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)


        public class PrinterItem
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public string SettingName { get; set; }
            public string PrinterName { get; set; }
        }
    }
}

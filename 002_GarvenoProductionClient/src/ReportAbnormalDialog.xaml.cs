/*
 * Lets the operator start an abnormal period for the current production order on this line. The
 * choices come from the "ProductionTimeAbnormalReason" common code list. On OK it checks the line
 * and work card and collects the selected reasons. After authorization it calls
 * ProductionHelper.StartAbnormalTime and refreshes BusinessContent's abnormal state. The dialog
 * closes with DialogResult true only when that succeeds.
 */
using Garveno.Client;
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// ReportAbnormalDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ReportAbnormalDialog : Window
    {
        /// <summary>
        /// Each item's IsSelected is toggled in the UI and read when OK is pressed.
        /// </summary>
        public ObservableCollection<CommonCodeItem> AbnormalTypes { get; } = new ObservableCollection<CommonCodeItem>();

        bool isSubmitting;

        public ReportAbnormalDialog()
        {
            InitializeComponent();
            this.Loaded += ReportAbnormalDialog_Loaded;
        }

        private void ReportAbnormalDialog_Loaded(object sender, RoutedEventArgs e)
        {
            LoadAbnormalTypes();
        }

        private async void LoadAbnormalTypes()
        {
            try
            {
                // Loads the code items for the "ProductionTimeAbnormalReason" list, replacing
                // whatever was listed before.
                var items = await CommonCodeHelper.GetCodeItemsAsync("ProductionTimeAbnormalReason");
                AbnormalTypes.Clear();
                AbnormalTypes.AddRange(items);
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
        }

        private void DialogCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (isSubmitting)
                return;

            int? productionLineId = BusinessContent.Default.ProductionLine?.Id;
            int? productionOrderId = BusinessContent.Default.CurrentWorkCard?.ProductionOrderId;

            // Unlike the recover dialog, each missing value is reported with its own error
            // message.
            if (productionLineId == null)
            {
                MessageDialog.Error("Invalid production line.");
                return;
            }

            if (productionOrderId == null)
            {
                MessageDialog.Error("There are no tasks in progress at this station.");
                return;
            }

            // The reasons are sent as the items' Name texts, not their ids or codes.
            var reasons = AbnormalTypes.Where(it => it.IsSelected).Select(it => it.Name).ToList();
            if (reasons.Count == 0)
            {
                MessageDialog.Warning("Please select one or more abnormal types.");
                return;
            }

            // Reporting needs an extra authorization step; a cancelled or closed authorization
            // sends nothing.
            var authDialog = new OperationAuthorizationDialog
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Message = "Are you sure to report these abnormals?",
                Title = "Report Abnormal"
            };

            if (authDialog.ShowDialog() == true)
            {
                ReportAbnormals(productionOrderId.Value, productionLineId.Value, reasons); 
            }
        }

        private async void ReportAbnormals(int productionOrderId, int productionUnitId, IEnumerable<string> abnormalReasons)
        {
            // The production line id is passed as ProductionUnitId.
            var args = new ProductionHelper.StartAbnormalTimeArgs
            {
                ProductionOrderId = productionOrderId,
                ProductionUnitId = productionUnitId,
                AbnormalReasons = abnormalReasons.ToArray()
            };

            try
            {
                if (this.isSubmitting)
                    return;

                this.isSubmitting = true;

                await ProductionHelper.StartAbnormalTime(args);

                // Refreshes the shared abnormal state only after the server accepted the report.
                BusinessContent.Default.RefreshInAbnormalState();

                DialogResult = true;
                Close();

            }
            catch (Exception ex)
            {
                // On failure the dialog stays open with the selection intact, so the operator can
                // try again.
                MessageDialog.Exception(ex);
            }
            finally
            {
                this.isSubmitting = false;
            }

        }
    }
}

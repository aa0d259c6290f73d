/*
 * Lets the operator end abnormal periods that are still active for the current work card's
 * production order on this production line. On load it fetches those ProductionTime entries of
 * type Abnormal, or shows an ErrorMessage when the line or order is missing. OK collects the
 * selected entries' ids and asks for authorization through OperationAuthorizationDialog. It then
 * calls ProductionHelper.EndAbnormalTime with RecoverToNormal set and refreshes BusinessContent's
 * abnormal state. The dialog closes with DialogResult true only after that call succeeds.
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
    /// RecoverAbnormalDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RecoverAbnormalDialog : Window
    {
        /// <summary>
        /// Text shown in the dialog when abnormals cannot be loaded; it is reset to null at the
        /// start of each load.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(RecoverAbnormalDialog));
                
        public ObservableCollection<ProductionTime> Abnormals { get; } = new ObservableCollection<ProductionTime>();

        /// <summary>
        /// Set while the end-abnormal request is in flight, so repeated OK presses do not submit
        /// twice.
        /// </summary>
        bool isSubmitting;

        public RecoverAbnormalDialog()
        {
            InitializeComponent();
            this.Loaded += RecoverAbnormalDialog_Loaded;
        }

        public string ErrorMessage
        {
            get { return this.GetValue(ErrorMessageProperty) as string; }
            set { this.SetValue(ErrorMessageProperty, value); }
        }

        private void RecoverAbnormalDialog_Loaded(object sender, RoutedEventArgs e)
        {
            LoadAbnormals();
        }

        private async void LoadAbnormals()
        {
            int? productionLineId = BusinessContent.Default.ProductionLine?.Id;
            int? productionOrderId = BusinessContent.Default.CurrentWorkCard?.ProductionOrderId;

            ErrorMessage = null;

            // The line is checked before the order, so when both are missing only the production
            // line message appears.
            if (!productionLineId.HasValue)
            {
                ErrorMessage = Lang.Current.GetText("Invalid production line.");
                return;
            }

            if (!productionOrderId.HasValue)
            {
                ErrorMessage = Lang.Current.GetText("There are no tasks in progress at this station.");
                return;
            }

            try
            {
                // Only abnormals still active for this order and line are listed, replacing any
                // earlier contents.
                var items = await ProductionHelper.GetActiveProductionTimes(productionOrderId.Value, productionLineId.Value, ProductionTimeType.Abnormal);
                Abnormals.Clear();
                Abnormals.AddRange(items);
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

            // Unlike the load step, a missing line or order here just returns without any message.
            if (productionOrderId == null || productionLineId == null)
                return;

            // The ids of the ProductionTime entries are sent, not reason names.
            var ids = Abnormals.Where(it => it.IsSelected).Select(it => it.Id).ToList();
            if (ids.Count == 0)
            {
                MessageDialog.Warning("Please select the abnormal that needs to be recovered.");
                return;
            }

            var authDialog = new OperationAuthorizationDialog
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Message = "Are you sure to recover these abnormals?",
                Title = "Recover Abnormal"
            };

            if (authDialog.ShowDialog() == true)
            {
                // Nothing is sent if the authorization dialog is cancelled or closed.
                RecoverAbnormals(productionOrderId.Value, productionLineId.Value, ids);
            }
        }

        private async void RecoverAbnormals(int productionOrderId, int productionUnitId, IEnumerable<int> abnormalIds)
        {
            // The production line id is passed as ProductionUnitId, and RecoverToNormal is always
            // true from this dialog.
            var args = new ProductionHelper.EndAbnormalTimeArgs
            {
                ProductionOrderId = productionOrderId,
                ProductionUnitId = productionUnitId,
                AbnormalIds = abnormalIds.ToArray(),
                RecoverToNormal = true
            };

            try
            {
                if (this.isSubmitting)
                    return;

                this.isSubmitting = true;

                await ProductionHelper.EndAbnormalTime(args);

                // Refreshes the shared abnormal state only after the server call succeeds, so
                // other views reflect the recovery.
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

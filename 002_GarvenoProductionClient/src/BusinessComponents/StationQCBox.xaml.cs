/*
 * A popup control that records the results of quality checks for products scanned at a station.
 * While loaded, it listens for barcodes. It accepts a scan when the scan's prefix matches one of
 * the production unit's tool codes and the remaining code matches the tracking-number pattern. The
 * accepted code enables the Pass and Reject commands. Each command asks for confirmation, then
 * submits the result for every distinct procedure on the unit's work cards. After a successful
 * submission the popup closes, a toast is shown, and a label is printed for rejections.
 * IsSubmitting blocks a second submission while one is in progress.
 */
namespace Garveno.ProductionClient.BusinessComponents
{
    using Garveno.Client;
    using Garveno.ProductionClient.Models;
    using Garveno.ProductionClient.Remote;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for StationQCBox.xaml
    /// </summary>
    public partial class StationQCBox : UserControl
    {
        public static readonly DependencyProperty ProductionUnitProperty = DependencyProperty.Register("ProductionUnit", typeof(ProductionUnit), typeof(StationQCBox));
        public static readonly DependencyProperty TrackingNumberProperty = DependencyProperty.Register("TrackingNumber", typeof(string), typeof(StationQCBox));
        public static readonly DependencyProperty IsSubmittingProperty = DependencyProperty.Register("IsSubmitting", typeof(bool), typeof(StationQCBox));

        public StationQCBox()
        {
            this.InitializeComponent();
            // Barcode listening follows Loaded and Unloaded, so the control only takes scans while
            // it is in the visual tree.
            this.Loaded += this.StationQCBox_Loaded;
            this.Unloaded += this.StationQCBox_Unloaded;
        }

        /// <summary>
        /// 取得或設定產線。
        /// </summary>
        public ProductionUnit ProductionUnit
        {
            get { return (ProductionUnit)this.GetValue(ProductionUnitProperty); }
            set { this.SetValue(ProductionUnitProperty, value); }
        }

        /// <summary>
        /// 取得或設定進行檢驗的完工條碼。
        /// </summary>
        public string TrackingNumber
        {
            get { return (string)this.GetValue(TrackingNumberProperty); }
            set { this.SetValue(TrackingNumberProperty, value); }
        }

        /// <summary>
        /// 是否正在送出檢驗。
        /// </summary>
        public bool IsSubmitting
        {
            get { return (bool)this.GetValue(IsSubmittingProperty); }
            set { this.SetValue(IsSubmittingProperty, value); }
        }

        private bool OnBarcodeInput(string barcode)
        {
            // Scans may arrive off the UI thread. The call re-enters itself on the Dispatcher at
            // Background priority and blocks until it returns. A non-bool result falls through to
            // false.
            if (!this.CheckAccess())
            {
                if (this.Dispatcher.Invoke(new Func<string, bool>(this.OnBarcodeInput), System.Windows.Threading.DispatcherPriority.Background, barcode) is bool result)
                {
                    return result;
                }
            }
            else
            {
                if (!this.IsLoaded)
                {
                    return false;
                }

                var cleanCode = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out var prefix);
                // The prefix is matched against tool codes ignoring case, so a prefix of "t1"
                // matches tool code "T1". Both checks must pass.
                if (this.ProductionUnit.Tools.Any(t => string.Equals(t.ToolCode, prefix, StringComparison.OrdinalIgnoreCase))
                    && BusinessContent.Default.ProductTrackingNumberCodeRegex.IsMatch(cleanCode))
                {
                    // A non-empty TrackingNumber is what enables both inspection commands.
                    this.TrackingNumber = cleanCode;
                    return true;
                }
            }

            return false;
        }

        private void InspectionPass_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The code is captured now, so a scan that arrives before the user confirms does not
            // change which product is submitted.
            if (this.TrackingNumber is string trackingNumber && !string.IsNullOrEmpty(trackingNumber))
            {
                MessageDialog.ConfirmToDo(
                    "Are you sure that this product has passed the inspection?",
                    () => this.DoInspection(trackingNumber, InspectionResult.Passed));
            }
        }

        private void InspectionPass_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(this.TrackingNumber);
        }

        private void InspectionReject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.TrackingNumber is string trackingNumber && !string.IsNullOrEmpty(trackingNumber))
            {
                MessageDialog.ConfirmToDo(
                    "Are you sure that this product has failed the inspection?",
                    () => this.DoInspection(trackingNumber, InspectionResult.Rejected));
            }
        }

        private void InspectionReject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(this.TrackingNumber);
        }

        private async void DoInspection(string trackingNumber, InspectionResult inspectionResult)
        {
            // A second command run during a submission is ignored.
            if (this.IsSubmitting)
            {
                return;
            }

            try
            {
                this.IsSubmitting = true;
                // With no production unit or no work cards, nothing is sent and no message is
                // shown.
                if (this.ProductionUnit is ProductionUnit productionUnit && productionUnit.WorkCards.Any())
                {
                    // Example: work cards with procedures 5, 5 and 7 give [5, 7].
                    var procedureIds = productionUnit.WorkCards.Select(wc => wc.ProcedureId).Distinct().ToList();
                    // The unit's own QC tag is used; if it is empty, the production line's tag is
                    // used instead.
                    var qcTag = string.IsNullOrEmpty(productionUnit.QCTag) ? BusinessContent.Default.ProductionLine.QCTag : productionUnit.QCTag;
                    // A false result leaves the popup open with no toast, so the user can try
                    // again.
                    if (await ProductionHelper.InspectProductAsync(trackingNumber, inspectionResult, procedureIds, qcTag))
                    {
                        AppStatus.Default.ClosePopup(this);
                        Toast.Default.Information("Semi-finished product inspection is completed.", trackingNumber);

                        // 不良品時自動列印標籤
                        if (inspectionResult == InspectionResult.Rejected)
                        {
                            PrintHelper.Default.Print("QCResult", trackingNumber);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Reset even after an exception, so the commands can be used again.
                this.IsSubmitting = false;
            }
        }

        private void StationQCBox_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with the registration in Loaded, so a removed popup stops receiving scans.
            BarcodeHelper.UnregisterBarcodeMonitor(this.OnBarcodeInput);
        }

        private void StationQCBox_Loaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.RegisterBarcodeMonitor(this.OnBarcodeInput);
        }
    }
}

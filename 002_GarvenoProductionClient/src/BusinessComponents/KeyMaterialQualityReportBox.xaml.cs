/*
 * Lets a worker check one key material at a station and record it as passed or rejected. While the
 * popup is loaded it listens for scanned barcodes. A scan whose prefix matches one of the
 * station's tool codes and whose code fits the tracking number pattern loads the product and its
 * check rules. The pass and reject commands are enabled once KeyMaterial is set; after
 * confirmation DoInspection submits the result with a QC tag, closes the popup on success and
 * prints a label for a rejection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// KeyMaterialQualityReportBox.xaml 的交互逻辑
    /// </summary>
    public partial class KeyMaterialQualityReportBox : UserControl
    {
        public KeyMaterialQualityReportBox()
        {
            InitializeComponent();

            // The barcode monitor is registered on Loaded and removed on Unloaded, so scans are
            // only taken while the popup is shown.
            Loaded += KeyMaterialQualityReportBox_Loaded;
            Unloaded += KeyMaterialQualityReportBox_Unloaded;
        }


        #region public ProductionUnit ProductionUnit
        public static readonly DependencyProperty ProductionUnitProperty =
            DependencyProperty.Register(nameof(ProductionUnit), typeof(ProductionUnit), typeof(KeyMaterialQualityReportBox));

        public ProductionUnit ProductionUnit
        {
            get => (ProductionUnit)GetValue(ProductionUnitProperty);
            set => SetValue(ProductionUnitProperty, value);
        }
        #endregion public ProductionUnit ProductionUnit

        #region public Product KeyMaterial
        public static readonly DependencyProperty KeyMaterialProperty =
            DependencyProperty.Register(nameof(KeyMaterial), typeof(Product), typeof(KeyMaterialQualityReportBox));

        public Product KeyMaterial
        {
            get => (Product)GetValue(KeyMaterialProperty);
            set => SetValue(KeyMaterialProperty, value);
        }
        #endregion public Product KeyMaterial

        #region public ObservableCollection<ProcedureCheckRule> CheckRules { get; }
        /// <summary>
        /// Created once and refilled in place by LoadKeyMaterial, since the get-only property
        /// cannot be replaced.
        /// </summary>
        public ObservableCollection<ProcedureCheckRule> CheckRules { get; } = new ObservableCollection<ProcedureCheckRule>();
        #endregion public ObservableCollection<ProcedureCheckRule> CheckRules { get; }

        #region public string TrackingNumber
        public static readonly DependencyProperty TrackingNumberProperty =
            DependencyProperty.Register(nameof(TrackingNumber), typeof(string), typeof(KeyMaterialQualityReportBox));

        public string TrackingNumber
        {
            get => (string)GetValue(TrackingNumberProperty);
            set => SetValue(TrackingNumberProperty, value);
        }
        #endregion public string TrackingNumber

        #region public bool IsSubmitting
        public static readonly DependencyProperty IsSubmittingProperty =
            DependencyProperty.Register(nameof(IsSubmitting), typeof(bool), typeof(KeyMaterialQualityReportBox));

        public bool IsSubmitting
        {
            get => (bool)GetValue(IsSubmittingProperty);
            set => SetValue(IsSubmittingProperty, value);
        }
        #endregion public bool IsSubmitting

        #region public bool IsWaiting
        /// <summary>
        /// Reuses WaitingBox's IsWaiting property through AddOwner rather than registering a new
        /// one; nothing in this class sets it.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(KeyMaterialQualityReportBox));

        public bool IsWaiting
        {
            get => (bool)GetValue(IsWaitingProperty);
            set => SetValue(IsWaitingProperty, value);
        }
        #endregion public bool IsWaiting


        #region private bool OnBarcodeInput(string barcode)
        /// <summary>
        /// Returns true only when the barcode was taken as a key material tracking number; any
        /// other barcode gets false.
        /// </summary>
        private bool OnBarcodeInput(string barcode)
        {
            // The monitor may call from a non-UI thread, so the call is re-run synchronously on
            // the dispatcher at Background priority and its bool result passed back; any other
            // result counts as false.
            if (!CheckAccess())
                return Dispatcher.Invoke(new Func<string, bool>(OnBarcodeInput), System.Windows.Threading.DispatcherPriority.Background, barcode) is bool result && result;

            if (!IsLoaded)
                return false;

            //匹配产品条码
            var code = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out var prefix);
            // Both tests must hold: the prefix equals one of this station's tool codes, ignoring
            // case, and the code matches the tracking number pattern. A valid tracking number with
            // another station's tool prefix is refused.
            if (ProductionUnit.Tools.Any(t => string.Equals(t.ToolCode, prefix, StringComparison.OrdinalIgnoreCase))
                && BusinessContent.Default.ProductTrackingNumberCodeRegex.IsMatch(code))
            {
                // Set before the lookup so the scanned number is shown even if no product is
                // found.
                TrackingNumber = code;
                LoadKeyMaterial(code);
                return true;
            }

            return false;
        }
        #endregion private bool OnBarcodeInput(string barcode)

        #region private async void LoadKeyMaterial(string trackingNumber)
        private async void LoadKeyMaterial(string trackingNumber)
        {
            try
            {
                // Cleared before the first await so rules from a previous scan are never shown
                // next to a new product.
                CheckRules.Clear();
                KeyMaterial = await ProductHelper.GetProductAsync(trackingNumber);
                // With no product, KeyMaterial stays null, which keeps both inspection commands
                // disabled.
                if (KeyMaterial == null)
                {
                    MessageDialog.Error("Invalid Key Material Tracking Number.");
                    return;
                }

                // Only a warning: the method carries on, so the rules are loaded and the product
                // can still be passed or rejected.
                if (!KeyMaterial.BoxId.HasValue)
                    MessageDialog.Error("This key material has been used or has not been boxed.");

                var checkRules = await ProcedureCheckRuleHelper.GetProductCheckRulesAsync(KeyMaterial.Id);
                if (checkRules != null)
                {
                    // Cleared again right before adding because another scan may have started a
                    // second load during the awaits; the last load to finish leaves only its own
                    // rules in the list.
                    CheckRules.Clear();
                    CheckRules.AddRange(checkRules);
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
        }
        #endregion private async void LoadKeyMaterial(string trackingNumber)


        #region private void InspectionPass_Executed(object sender, ExecutedRoutedEventArgs e)
        private void InspectionPass_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The product is captured at click time, and its tracking number goes to the toast
            // even if a later scan replaces KeyMaterial before the user confirms.
            var km = KeyMaterial;
            if (km != null)
                MessageDialog.ConfirmToDo("Are you sure you want to mark this product as good quality?", 
                    () => DoInspection(km.TrackingNumber, InspectionResult.Passed));
        }
        #endregion private void InspectionPass_Executed(object sender, ExecutedRoutedEventArgs e)

        #region private void InspectionPass_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void InspectionPass_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = KeyMaterial != null;
        }
        #endregion private void InspectionPass_CanExecute(object sender, CanExecuteRoutedEventArgs e)

        #region private void InspectionReject_Executed(object sender, ExecutedRoutedEventArgs e)
        private void InspectionReject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var km = KeyMaterial;
            if (km != null)
                MessageDialog.ConfirmToDo("Are you sure you want to mark this product as non good quality?", 
                    () => DoInspection(km.TrackingNumber, InspectionResult.Rejected));
        }
        #endregion private void InspectionReject_Executed(object sender, ExecutedRoutedEventArgs e)

        #region private void InspectionReject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void InspectionReject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = KeyMaterial != null;
        }
        #endregion private void InspectionReject_CanExecute(object sender, CanExecuteRoutedEventArgs e)

        #region private async void DoInspection(string trackingNumber, InspectionResult inspectionResult)
        private async void DoInspection(string trackingNumber, InspectionResult inspectionResult)
        {
            if (IsSubmitting)
                return;

            try
            {
                IsSubmitting = true;
                var productionUnit = ProductionUnit;
                // The Id sent, and the tracking number and Id on the printed label, come from
                // KeyMaterial as it is when the submission starts.
                var keyMaterial = KeyMaterial;
                if (productionUnit != null
                    && keyMaterial != null)
                {
                    // A null or empty station QC tag falls back to the production line's tag: a
                    // station tag "" with line tag "L1" sends "L1", while a station tag "S1" sends
                    // "S1".
                    var qcTag = string.IsNullOrEmpty(productionUnit.QCTag) ? BusinessContent.Default.ProductionLine.QCTag : productionUnit.QCTag;
                    // On a false result nothing is closed, shown or printed, and the popup stays
                    // open for another try.
                    if (await ProductionHelper.InspectKeyMaterialAsync(keyMaterial.Id, inspectionResult, productionUnit.Id, qcTag))
                    {
                        AppStatus.Default.ClosePopup(this);

                        Toast.Default.Information("Inspection completed.", trackingNumber);

                        // Only rejected items print, using the "QCResult" template, after the
                        // popup has closed and the toast has been shown.
                        if (inspectionResult == InspectionResult.Rejected)
                            PrintHelper.Default.Print("QCResult", keyMaterial.TrackingNumber, keyMaterial.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Reset on every path so the flag never stays set after success, failure or an
                // exception.
                IsSubmitting = false;
            }
        }
        #endregion private async void DoInspection(string trackingNumber, InspectionResult inspectionResult)

        #region private void KeyMaterialQualityReportBox_Unloaded(object sender, RoutedEventArgs e)
        private void KeyMaterialQualityReportBox_Unloaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.UnregisterBarcodeMonitor(OnBarcodeInput);
        }
        #endregion private void KeyMaterialQualityReportBox_Unloaded(object sender, RoutedEventArgs e)

        #region private void KeyMaterialQualityReportBox_Loaded(object sender, RoutedEventArgs e)
        private void KeyMaterialQualityReportBox_Loaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.RegisterBarcodeMonitor(OnBarcodeInput, false);
        }
        #endregion private void KeyMaterialQualityReportBox_Loaded(object sender, RoutedEventArgs e)
    }
}

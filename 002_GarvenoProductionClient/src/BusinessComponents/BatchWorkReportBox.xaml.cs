/*
 * Collects a finished quantity for one work card and submits it as a single batch report for a
 * station. The text is reset to zero or to the card's full remaining quantity, checked when OK
 * runs, confirmed by the user and then passed to SubmitBatchReport. SubmitBatchReport awaits the
 * business service and closes the popup on success. IsSubmitting is shared between the OK
 * command's enabled state and the submit method, so only one submission runs at a time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.Client;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// BatchWorkReportBox.xaml 的交互逻辑
    /// </summary>
    public partial class BatchWorkReportBox : UserControl
    {
        public BatchWorkReportBox()
        {
            InitializeComponent();
        }

        #region public ProductionUnit ProductionUnit
        public static readonly DependencyProperty ProductionUnitProperty =
            DependencyProperty.Register(nameof(ProductionUnit), typeof(ProductionUnit), typeof(BatchWorkReportBox));

        /// <summary>
        /// Station passed to the batch report call; it is read when the confirmation is accepted,
        /// not when OK is pressed.
        /// </summary>
        public ProductionUnit ProductionUnit
        {
            get => (ProductionUnit) GetValue(ProductionUnitProperty);
            set => SetValue(ProductionUnitProperty, value);
        }
        #endregion public ProductionUnit ProductionUnit

        #region public WorkCard WorkCard
        public static readonly DependencyProperty WorkCardProperty =
            DependencyProperty.Register(nameof(WorkCard), typeof(WorkCard), typeof(BatchWorkReportBox));

        public WorkCard WorkCard
        {
            get => (WorkCard) GetValue(WorkCardProperty);
            set => SetValue(WorkCardProperty, value);
        }
        #endregion public WorkCard WorkCard

        #region public string QuantityText
        public static readonly DependencyProperty QuantityTextProperty =
            DependencyProperty.Register(nameof(QuantityText), typeof(string), typeof(BatchWorkReportBox));

        public string QuantityText
        {
            get => (string) GetValue(QuantityTextProperty);
            set => SetValue(QuantityTextProperty, value);
        }
        #endregion public string QuantityText

        #region public bool IsSubmitting
        public bool IsSubmitting
        {
            get => (bool) GetValue(IsSubmittingProperty);
            set => SetValue(IsSubmittingProperty, value);
        }

        public static readonly DependencyProperty IsSubmittingProperty =
            DependencyProperty.Register(nameof(IsSubmitting), typeof(bool), typeof(BatchWorkReportBox));
        #endregion public bool IsSubmitting

        #region private void Reset_Executed(object sender, ExecutedRoutedEventArgs e)
        private void Reset_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter of "AllRemainingQuantity", in any letter case, fills in the card's whole
            // unfinished quantity; any other parameter, or none, resets to "0". The G29 format
            // drops trailing zeros, so a remaining 12.50 shows as "12.5".
            if (e.Parameter is string parameter && string.Equals(parameter, "AllRemainingQuantity", System.StringComparison.OrdinalIgnoreCase))
                QuantityText = WorkCard.UnfinishedQuantity.ToString("G29");
            else
                QuantityText = "0";
        }
        #endregion private void Reset_Executed(object sender, ExecutedRoutedEventArgs e)

        #region private void OK_Executed(object sender, ExecutedRoutedEventArgs e)
        private void OK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The text must parse as a double in the current culture and be above zero, so "0",
            // "-3" and "abc" all give the invalid quantity error.
            if (double.TryParse(QuantityText, out double qty) && qty > 0.0)
            {
                // A quantity equal to the remaining amount is allowed: with 12 remaining, 12 goes
                // on to confirmation and 12.5 is refused.
                if (qty > WorkCard.UnfinishedQuantity)
                    MessageDialog.Error("The quantity exceeds the tasks.");
                else
                    MessageDialog.ConfirmToDo("Are you sure you want to submit this work?", () => SubmitBatchReport(ProductionUnit, qty));
            }
            else
                MessageDialog.Error("Invalid Quantity.");
        }
        #endregion private void OK_Executed(object sender, ExecutedRoutedEventArgs e)

        #region private void OK_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        private void OK_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only empty text and a running submission disable OK; whether the text is a valid
            // quantity is left to OK_Executed, so OK stays enabled for text such as "abc".
            e.CanExecute = QuantityText is string qtyText
                 && !string.IsNullOrEmpty(qtyText)
                 && !IsSubmitting;
        }
        #endregion private void OK_CanExecute(object sender, CanExecuteRoutedEventArgs e)

        #region private SubmitBatchReport(ProductionUnit station, double qty)
        private async void SubmitBatchReport(ProductionUnit station, double qty)
        {
            // Second guard against double submission, for a confirmation accepted while an earlier
            // call is still awaiting.
            if (IsSubmitting)
                return;

            // No request is sent without a selected work shift, and IsSubmitting is not yet set,
            // so the user can pick a shift and retry.
            if (BusinessContent.Default.WorkShift == null)
            {
                Toast.Default.Error("Please select a work shift.");
                return;
            }

            try
            {
                IsSubmitting = true;
                // The popup closes only on a true result; a false result leaves it open with the
                // entered quantity kept.
                if (await BusinessContent.Default.WorkReportByBatchAsync(station, qty, WorkCard))
                    AppStatus.Default.ClosePopup(this);
            }
            catch (System.Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Cleared on every outcome so the OK command becomes available again.
                IsSubmitting = false;
            }
        }
        #endregion private SubmitBatchReport(ProductionUnit station, double qty)
    }
}

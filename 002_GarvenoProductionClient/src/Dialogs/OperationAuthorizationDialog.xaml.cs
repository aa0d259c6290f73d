/*
 * Confirms an operation by identifying an employee, either from a scanned badge barcode or from a
 * number typed into EmployeeNumber. While the window is loaded, a barcode monitor is registered.
 * Any scan that parses and matches the employee-number pattern is copied into EmployeeNumber. OK
 * then authenticates that number asynchronously against the current production line. IsWaiting
 * marks the request in flight and blocks overlapping ones. Success closes with DialogResult true,
 * and a rejection or exception shows ErrorMessage and leaves the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.ProductionClient.Remote;

namespace Garveno.ProductionClient.Dialogs
{
    /// <summary>
    /// OperationAuthorizationDialog.xaml 的交互逻辑
    /// </summary>
    public partial class OperationAuthorizationDialog : Window
    {
        #region Dependency Properties

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message),
            typeof(string),
            typeof(OperationAuthorizationDialog));

        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(
            nameof(ErrorMessage),
            typeof(string),
            typeof(OperationAuthorizationDialog));

        public static readonly DependencyProperty EmployeeNumberProperty = DependencyProperty.Register(
            nameof(EmployeeNumber),
            typeof(string),
            typeof(OperationAuthorizationDialog));

        /// <summary>
        /// AddOwner reuses the property already registered on WaitingBox rather than registering a
        /// new one, so both types share one property identity and its metadata.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(
            typeof(OperationAuthorizationDialog));

        #endregion Dependency Properties

        public OperationAuthorizationDialog()
        {
            InitializeComponent();
            // Hooking Loaded and Unloaded limits the barcode monitor to the time the window is on
            // screen.
            Loaded += OperationAuthorizationDialog_Loaded;
            Unloaded += OperationAuthorizationDialog_Unloaded;
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public string EmployeeNumber
        {
            get { return (string)GetValue(EmployeeNumberProperty); }
            set { SetValue(EmployeeNumberProperty, value); }
        }

        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DoValidation();
        }

        /// <summary>
        /// Nothing awaits this async void method, so every exception from authentication must be
        /// caught inside it and turned into ErrorMessage.
        /// </summary>
        private async void DoValidation()
        {
            // Ignores repeated OK presses while an authentication request is still running.
            if (IsWaiting) { return; }

            ErrorMessage = null;
            // An empty employee number does nothing at all; no request is sent and no error is
            // shown.
            if (!string.IsNullOrEmpty(EmployeeNumber))
            {
                try
                {
                    IsWaiting = true;
                    if (await EmployeeHelper.AuthenticateAsync(EmployeeNumber, BusinessContent.Default.ProductionLine.Id))
                    {
                        // The code after the await resumes on the UI thread, because await
                        // captures the dispatcher context, so setting DialogResult here is
                        // allowed.
                        this.DialogResult = true;
                        Close();
                    }
                    else
                    {
                        ErrorMessage = "Verification Failed.";
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                }
                finally
                {
                    // Clearing the flag in finally lets the operator try again after a rejection
                    // or an exception.
                    IsWaiting = false;
                }
            }
        }

        private void DialogCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OperationAuthorizationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.RegisterBarcodeMonitor(OnBarcodeInput, false);
        }

        private void OperationAuthorizationDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.UnregisterBarcodeMonitor(OnBarcodeInput);
        }

        /// <summary>
        /// Returns true only when the scan was taken as an employee number, and false for any other
        /// barcode or when the window is no longer loaded.
        /// </summary>
        private bool OnBarcodeInput(string barcode)
        {
            if (CheckAccess())
            {
                if (IsLoaded)
                {
                    string barcodeValue, prefix;
                    barcodeValue = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out prefix);
                    // A null value means the barcode did not parse, and only values matching the
                    // employee-number pattern replace EmployeeNumber.
                    if (barcodeValue != null && BusinessContent.Default.EmployeeNumberCodeRegex.IsMatch(barcodeValue))
                    {
                        EmployeeNumber = barcodeValue;
                        return true;
                    }
                }
            }
            else
            {
                // Off the UI thread, the call re-enters itself through Dispatcher.Invoke at
                // Background priority, and the calling thread blocks until the UI thread returns
                // the result.
                return Dispatcher.Invoke(() => OnBarcodeInput(barcode), System.Windows.Threading.DispatcherPriority.Background);
            }
            return false;
        }
    }
}

/*
 * Loads the work shifts, takes an employee number typed or scanned, and after confirmation
 * authenticates that employee against the current production line and switches the line to the
 * chosen shift. On load it fills the shift list and starts a barcode listener, which it removes on
 * unload. The OK command, from the button or Enter, validates input, asks for confirmation and
 * then runs the async switch. IsWaiting is set for the whole remote call and blocks both
 * OK_CanExecute and the handlers. Validation, authentication and switch errors all go into
 * ErrorMessage, which the view binds to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;

namespace Garveno.ProductionClient.BusinessComponents
{
    public partial class SwitchWorkStationBox : UserControl
    {
        /// <summary>
        /// The combo box is bound to this one instance, so it is cleared and refilled in place
        /// rather than replaced, and the binding stays attached.
        /// </summary>
        public ObservableCollection<WorkShift> WorkShifts { get; private set; } = new ObservableCollection<WorkShift>();

        public SwitchWorkStationBox()
        {
            InitializeComponent();
            Loaded += SwitchWorkStationBox_Loaded;
            Unloaded += SwitchWorkStationBox_Unloaded;
        }

        /// <summary>
        /// AddOwner gives this control the same dependency property as WaitingBox rather than
        /// registering a new one.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(SwitchWorkStationBox));

        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        public static readonly DependencyProperty SelectedWorkShiftProperty
            = DependencyProperty.Register(nameof(SelectedWorkShift), typeof(WorkShift), typeof(SwitchWorkStationBox));

        public WorkShift SelectedWorkShift
        {
            get { return (WorkShift)GetValue(SelectedWorkShiftProperty); }
            set { SetValue(SelectedWorkShiftProperty, value); }
        }

        public static readonly DependencyProperty ErrorMessageProperty
            = DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(SwitchWorkStationBox));

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty EmployeeNumberProperty
            = DependencyProperty.Register(nameof(EmployeeNumber), typeof(string), typeof(SwitchWorkStationBox));

        public string EmployeeNumber
        {
            get { return (string)GetValue(EmployeeNumberProperty); }
            set { SetValue(EmployeeNumberProperty, value); }
        }

        private void SwitchWorkStationBox_Loaded(object sender, RoutedEventArgs e)
        {
            LoadWorkShifts();
            // The Unloaded handler removes this same delegate, so scans reach this control only
            // while it is loaded.
            BarcodeHelper.RegisterBarcodeMonitor(OnBarcodeInput, false);
        }

        private void SwitchWorkStationBox_Unloaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.UnregisterBarcodeMonitor(OnBarcodeInput);
        }

        /// <summary>
        /// This is async void and nothing awaits it, so fetch errors must be caught here. Refresh
        /// also calls it, which resets the selection to the first shift, or to null if the fetch
        /// returns null.
        /// </summary>
        private async void LoadWorkShifts()
        {
            try
            {
                var workShifts = await WorkShiftHelper.GetAllAsync();

                WorkShifts.Clear();
                if (workShifts != null)
                {
                    WorkShifts.AddRange(workShifts);
                }
                SelectedWorkShift = WorkShifts.FirstOrDefault();//初始化下拉框
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
        }

        private void OK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (IsWaiting)//防止OK按钮和回车同时触发
            {
                return;
            }
            // Clear the old message first so it does not remain once the new input passes.
            ErrorMessage = null;

            var employeeNumber = EmployeeNumber;
            // The null check must come first because Regex.IsMatch throws on a null input.
            if (employeeNumber == null || !BusinessContent.Default.EmployeeNumberCodeRegex.IsMatch(employeeNumber))
            {
                ErrorMessage = "Invalid Employee Number.";
                return;
            }
            // The number and shift are copied into locals so the confirmation callback uses the
            // values from when OK was pressed, even if the fields change while the dialog is open.
            var selectedWorkShift = SelectedWorkShift;
            if (selectedWorkShift == null)
            {
                ErrorMessage = "Please select a work shift.";
                return;
            }

            MessageDialog.ConfirmToDo("Are you sure to switch work shift?",
                () => SwitchWorkShift(employeeNumber, selectedWorkShift));
        }

        private async void SwitchWorkShift(string employeeNumber, WorkShift workShift)
        {
            if (IsWaiting)//防止OK按钮和回车同时触发
            {
                return;
            }

            try
            {
                // This is set before the first await, so a second call during the remote work
                // returns at the check above.
                IsWaiting = true;

                // If authentication fails or no shift is given, the message is "Verification
                // Failed."; if SwitchWorkShiftAsync returns false, the pop-up stays open and
                // ErrorMessage stays empty.
                if (await EmployeeHelper.AuthenticateAsync(employeeNumber, BusinessContent.Default.ProductionLine.Id)
                    && workShift != null)
                {
                    if (await BusinessContent.Default.SwitchWorkShiftAsync(workShift))
                    {
                        AppStatus.Default.ClosePopup(this);
                    }
                }
                else
                {
                    ErrorMessage = "Verification Failed.";
                }
            }
            catch (Exception ex)
            {
                // Remote errors are shown in the inline message rather than in a dialog.
                ErrorMessage = ex.Message;
            }
            finally
            {
                IsWaiting = false;//操作结束才关闭
            }
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadWorkShifts();
        }

        private void OK_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // This greys out the OK button and blocks Enter while a switch is running.
            e.CanExecute = !IsWaiting;
        }

        /// <summary>
        /// 当窗口显示时，若条码扫描枪输入员工号，则自动输入
        /// </summary>
        /// <param name="barcode"></param>
        private bool OnBarcodeInput(string barcode)
        {
            var code = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out string prefix);//不判断Prefix
            // Returns true only when the parsed text matches the employee-number pattern;
            // otherwise the field is left unchanged.
            if (code != null && BusinessContent.Default.EmployeeNumberCodeRegex.IsMatch(code))
            {
                // Dispatcher.Invoke moves the assignment onto the UI thread that owns the property
                // and blocks until it runs; Background priority queues it behind higher-priority
                // UI work.
                Dispatcher.Invoke(() => EmployeeNumber = code, System.Windows.Threading.DispatcherPriority.Background);
                return true;
            }
            return false;
        }

    }

}

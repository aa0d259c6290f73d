/*
 * A WPF dialog that lets the current employee choose a production line and a work shift before
 * starting work. On initialization it fills two observable collections, one with the employee's
 * production lines and one with all shifts. It preselects the line saved in settings, or else the
 * first line, and always the first shift. IsWaiting stops a refresh from starting while a load is
 * still running. OK closes with a true DialogResult only when both selections are non-null;
 * otherwise it sets ErrorMessage and keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
namespace Garveno.ProductionClient
{
    public partial class ProductionLineStartDialog : Window
    {
        public ProductionLineStartDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// AddOwner reuses the identifier of WaitingBox's IsWaiting property instead of registering
        /// a new one, so this window exposes the same property.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(ProductionLineStartDialog));
        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }


        /// <summary>
        /// The collection instance is created once and then only cleared and refilled, so bindings
        /// to it stay attached across refreshes.
        /// </summary>
        public ObservableCollection<ProductionUnit> ProductionLines { get; private set; } = new ObservableCollection<ProductionUnit>();
        public static readonly DependencyProperty SelectedProductionLineProperty =
            DependencyProperty.Register("SelectedProductionLine", typeof(ProductionUnit), typeof(ProductionLineStartDialog));
        public ProductionUnit SelectedProductionLine
        {
            get { return (ProductionUnit)GetValue(SelectedProductionLineProperty); }
            set { SetValue(SelectedProductionLineProperty, value); }
        }
        

        public ObservableCollection<WorkShift> WorkShifts { get; private set; } = new ObservableCollection<WorkShift>();
        public static readonly DependencyProperty SelectedWorkShiftProperty =
            DependencyProperty.Register("SelectedWorkShift", typeof(WorkShift), typeof(ProductionLineStartDialog));
        public WorkShift SelectedWorkShift
        {
            get { return (WorkShift)GetValue(SelectedWorkShiftProperty); }
            set { SetValue(SelectedWorkShiftProperty, value); }
        }


        // Using a DependencyProperty as the backing store for ErrorMessage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(ProductionLineStartDialog));
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            LoadDatas();
        }


        /// <summary>
        /// IsWaiting is set before the first await, so a second call made while this one is
        /// suspended returns at the guard. The catch resets the flag, so a failed load can be
        /// retried through Refresh.
        /// </summary>
        private async void LoadDatas()
        {
            if (this.IsWaiting) return;

            try
            {
                this.IsWaiting = true;
                var productionLines = await ProductionUnitHelper.GetEmployeeProductionUnitsAsync(AppStatus.Default.Employee.Id, "ProductionLine");
                this.ProductionLines.Clear();
                if (productionLines != null)
                {
                    foreach (var productionLine in productionLines)
                    {
                        this.ProductionLines.Add(productionLine);
                    }
                }
                // A stored value of 0, which is also the default, means no line was saved.
                // Example: if 7 is stored but the reloaded list has no line with Id 7,
                // FirstOrDefault yields null and the fallback below picks the first line. If the
                // list is empty, the selection stays null and OK will refuse.
                var lastProductionLineId = Settings.Default.GetInt("ProductionLineId", 0);
                if (lastProductionLineId > 0)
                {
                    this.SelectedProductionLine = this.ProductionLines.FirstOrDefault(pl => pl.Id == lastProductionLineId);
                }
                if (this.SelectedProductionLine == null)
                {
                    this.SelectedProductionLine = this.ProductionLines.FirstOrDefault();
                }

                var shifts = await WorkShiftHelper.GetAllAsync();
                this.WorkShifts.Clear();
                if (shifts != null)
                {
                    this.WorkShifts.AddRange(shifts);
                }
                // The shift is not remembered between sessions; the first loaded shift is always
                // selected.
                this.SelectedWorkShift = this.WorkShifts.FirstOrDefault();
                this.IsWaiting = false;
            }
            catch (Exception ex)
            {
                this.IsWaiting = false;
                MessageDialog.Exception(this, ex);
            }
        }

        /// <summary>
        /// DragMove needs the left button to be held down, which is why the button state is checked
        /// first. The check lets the user drag the window by any area that passes this event up.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void OK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The line is checked before the shift, so only one message shows at a time.
            if (this.SelectedProductionLine == null)
            {
                this.ErrorMessage = "Please select a production line.";
                return;
            }
            if (this.SelectedWorkShift == null)
            {
                this.ErrorMessage = "Please select a work shift.";
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// LoadDatas checks the same flag, so a refresh during a load is ignored either way.
        /// </summary>
        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!IsWaiting)
            {
                LoadDatas();
            }
        }
    }
}

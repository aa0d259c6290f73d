/*
 * A WPF panel that shows print jobs one page at a time, filtered by job status. The constructor
 * builds the status options and restores the saved filter. Changing the filter saves it and
 * reloads the list. LoadData fetches a page from PrintJobDataTable and is guarded by IsWaiting,
 * which also turns off Refresh while a load runs. The command handlers refresh the current page,
 * reprint the selected job after a confirmation, reload after a confirmed manual print, or jump to
 * a requested page.
 */
using Garveno.Client;
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.LocalStorage;
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Garveno.ProductionClient.Panels
{
    /// <summary>
    /// Interaction logic for PrintPanel.xaml
    /// </summary>
    public partial class PrintPanel : UserControl
    {
        public static readonly DependencyProperty SelectedPrintJobProperty = DependencyProperty.Register(
            "SelectedPrintJob", typeof(PrintJob), typeof(PrintPanel));

        public static readonly DependencyProperty SelectedStatusProperty = DependencyProperty.Register(
            "SelectedStatus", typeof(OptionItem), typeof(PrintPanel));

        #region Properties

        /// <summary>
        /// The page size of 20 is what LoadData passes to GetPageAsync.
        /// </summary>
        public PageCollection<PrintJob> PrintJobs { get; private set; } = new PageCollection<PrintJob>(20);

        public List<OptionItem> StatusList { get; private set; } = new List<OptionItem>();

        #endregion // Properties

        /// <summary>
        /// The selected print job
        /// </summary>
        public PrintJob SelectedPrintJob
        {
            get => (PrintJob)GetValue(SelectedPrintJobProperty);
            set => SetValue(SelectedPrintJobProperty, value);
        }

        /// <summary>
        /// AddOwner reuses WaitingBox's IsWaiting property identifier here instead of registering a
        /// new one.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty
            = WaitingBox.IsWaitingProperty.AddOwner(typeof(PrintPanel));
        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        public OptionItem SelectedStatus
        {
            get => (OptionItem)GetValue(SelectedStatusProperty);
            set => SetValue(SelectedStatusProperty, value);
        }

        public PrintPanel()
        {
            InitializeComponent();

            // The "All" option has no value, so LoadData turns it into a null status, meaning no
            // filter.
            StatusList.Add(new OptionItem("All"));
            StatusList.Add(new OptionItem("Standby", PrintJobStatus.Standby));
            StatusList.Add(new OptionItem("Finished", PrintJobStatus.Finished));
            StatusList.Add(new OptionItem("Failed", PrintJobStatus.Failed));
            StatusList.Add(new OptionItem("Cancelled", PrintJobStatus.Cancelled));

            // If no option matches the stored value, this stays null, which LoadData also treats
            // as no filter. Assigning a match here runs OnPropertyChanged, which saves the filter
            // and starts a load before the Loaded event.
            SelectedStatus = StatusList
                .FirstOrDefault(l => l.EqualsValue(Settings.Default
                    .Get("PrintJobs_Status_Filter", null).GetEnumValue<PrintJobStatus>()));

            this.Loaded += PrintPanel_Loaded;
        }

        private void PrintPanel_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == SelectedStatusProperty)
            {
                // Saves the enum value as a string under the key the constructor reads, or null
                // for "All".
                Settings.Default.Set("PrintJobs_Status_Filter", SelectedStatus?.Value?.ToString());
                LoadData();
            }
        }

        private async void LoadData(int pageIndex = 0)
        {
            // While a load is in flight, later calls return at once, so a page or filter change
            // made during a load is not queued.
            if (IsWaiting)
            {
                return;
            }
            try
            {
                IsWaiting = true;
                PrintJobStatus? status = null;
                // The pattern match succeeds only for PrintJobStatus values, so "All" or a null
                // selection gives a null status.
                if (SelectedStatus?.Value is PrintJobStatus statusValue)
                {
                    status = statusValue;
                }
                var page = await PrintJobDataTable.Default.GetPageAsync(status, PrintJobs.PageSize, pageIndex);
                // A null page leaves the current rows and selection as they were.
                if (page != null)
                {
                    PrintJobs.Assign(page);
                    // An empty page gives a null selection, which disables PrintAgain.
                    SelectedPrintJob = PrintJobs.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex, null);
            }
            finally
            {
                // Clearing IsWaiting here, even after a failure, lets Refresh and later loads run
                // again.
                IsWaiting = false;
            }
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!IsWaiting)
            {
                // Reloads the current page instead of going back to the first page.
                LoadData(PrintJobs.PageIndex);
            }
        }

        private void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsLoaded && !IsWaiting;
        }

        private void PrintAgain_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The job is captured here, so the confirmation reprints the job that was selected
            // when the command ran, even if the selection changes afterwards.
            var job = this.SelectedPrintJob;
            if (job != null)
            {
                MessageDialog.ConfirmToDo("Are you sure print this job again?",
                    () =>
                    {
                        PrintHelper.Default.PrintAgain(job);
                    });
            }
        }

        private void PrintAgain_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedPrintJob != null;
        }

        private void ManualPrint_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new ManualPrintAgainDialog
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // Only a dialog result of true reloads the list; a cancelled dialog leaves it
            // unchanged.
            if (dialog.ShowDialog() == true)
            {
                LoadData(PrintJobs.PageIndex);
            }
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter of any other type is ignored.
            if (e.Parameter is PaginationParameter parameter)
            {
                LoadData(parameter.PageIndex);
            }
        }
    }
}

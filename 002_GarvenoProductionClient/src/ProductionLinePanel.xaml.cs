/*
 * Mirrors the shared business context's production line and current work card through bindings set
 * up in the constructor. It routes the XAML commands to popups or dialogs, and each one is given
 * the production unit or work card it needs. CanExecute handlers decide what is enabled by
 * checking the line, the work card and that card's process method. Piece-by-piece reporting goes
 * through WorkReportOne, which holds IsReporting during the server call and then starts a 3000 ms
 * cooldown that the timer counts down in 500 ms steps. Batch reporting opens a separate popup and
 * has no cooldown.
 */
using Garveno.ProductionClient.BusinessComponents;
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Garveno.ProductionClient
{
    public partial class ProductionLinePanel : UserControl
    {
        /// <summary>
        /// Each tick subtracts this step from ReportWaitingTime, so a 3000 ms cooldown ends after
        /// six ticks.
        /// </summary>
        private const int ReportWaitingInterval = 500;
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so Timer_Tick can change dependency properties
        /// directly.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// AddOwner shares the property with BusinessContent, and the constructor binds it to
        /// BusinessContent.Default so the panel follows the shared line.
        /// </summary>
        public static DependencyProperty ProductionLineProperty = BusinessContent.ProductionLineProperty.AddOwner(typeof(ProductionLinePanel));

        public static DependencyProperty CurrentWorkCardProperty = BusinessContent.CurrentWorkCardProperty.AddOwner(typeof(ProductionLinePanel));

        /// <summary>
        /// Cooldown left in milliseconds after a single-piece report; WorkReport_CanExecute keeps
        /// reporting disabled while it is above zero.
        /// </summary>
        public static DependencyProperty ReportWaitingTimeProperty = DependencyProperty.Register(nameof(ReportWaitingTime),
            typeof(int), typeof(ProductionLinePanel), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// True while WorkReportOne awaits the server; both WorkReport_CanExecute and the handlers'
        /// guards reject new reports while it is set.
        /// </summary>
        public static DependencyProperty IsReportingProperty = DependencyProperty.Register(nameof(IsReporting),
            typeof(bool), typeof(ProductionLinePanel));

        public ProductionLinePanel()
        {
            InitializeComponent();
            // The binding path is taken from the shared property's registered name, so the source
            // property and this one stay matched.
            this.SetBinding(ProductionLineProperty, new Binding(BusinessContent.ProductionLineProperty.Name) { Source = BusinessContent.Default });
            this.SetBinding(CurrentWorkCardProperty, new Binding(BusinessContent.CurrentWorkCardProperty.Name) { Source = BusinessContent.Default });
            // The interval must match ReportWaitingInterval because Timer_Tick subtracts that
            // constant, not the real elapsed time.
            timer.Interval = TimeSpan.FromMilliseconds(ReportWaitingInterval);
            timer.Tick += Timer_Tick;
        }

        public ProductionUnit ProductionLine
        {
            get { return (ProductionUnit)GetValue(ProductionLineProperty); }
            set { SetValue(ProductionLineProperty, value); }
        }

        public WorkCard CurrentWorkCard
        {
            get { return (WorkCard)GetValue(CurrentWorkCardProperty); }
            set { SetValue(CurrentWorkCardProperty, value); }
        }

        public int ReportWaitingTime
        {
            get { return (int)GetValue(ReportWaitingTimeProperty); }
            set { SetValue(ReportWaitingTimeProperty, value); }
        }

        public bool IsReporting
        {
            get { return (bool)GetValue(IsReportingProperty); }
            set { SetValue(IsReportingProperty, value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<MaterialQuantity> Materials { get; private set; } = new System.Collections.ObjectModel.ObservableCollection<MaterialQuantity>();

        public System.Collections.Generic.List<BomMaterial> Bom { get; private set; } = new System.Collections.Generic.List<BomMaterial>();

        private void StationTasks_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var panel = new StationTasksView {
                SelectedProductionUnit = BusinessContent.Default.ProductionLine,
                ShowProductionUnits = false,
            };
            AppStatus.Default.ShowPopup(panel);
        }

        private void StationWorkers_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Commands whose parameter is not a ProductionUnit are ignored.
            if (e.Parameter is ProductionUnit pu)
            {
                var box = new StationWorkersBox { ProductionUnit = pu };
                AppStatus.Default.ShowPopup(box);
            }
        }

        private void StationMaterials_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Executed also requires the parameter's own CurrentWorkCard, so a unit without a card
            // does nothing even when this check passes.
            e.CanExecute = (ProductionLine != null && CurrentWorkCard != null);
        }

        private void StationMaterials_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ProductionUnit pu && pu.CurrentWorkCard != null)
            {
                var box = new StationMaterialsView { ProductionUnit = pu };
                AppStatus.Default.ShowPopup(box);
            }
        }

        private void StationTaskFinish_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Completions are enabled only for a work card with no process method.
            e.CanExecute = (ProductionLine != null && CurrentWorkCard != null && string.IsNullOrEmpty(CurrentWorkCard.ProcessMethod));
        }

        private void StationTaskFinish_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ProductionLine is ProductionUnit pu && CurrentWorkCard is WorkCard wc)
            {
                var panel = new StationProductCompletionsView { ProductionUnit = pu, WorkCard = wc };
                AppStatus.Default.ShowPopup(panel);
            }
        }

        private void QC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ProductionLine != null && ProductionLine.ProcedureCheckRules.Any());
        }

        private void QC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ProductionUnit pu && pu.ProcedureCheckRules.Any())
            {
                var box = new StationQCBox { ProductionUnit = pu };
                AppStatus.Default.ShowPopup(box);
            }
        }

        private void RefreshStatus_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ProductionLine != null && !ProductionLine.IsBusy;
        }

        /// <summary>
        /// While IsBusy is set, RefreshStatus_CanExecute disables the command, and the finally
        /// block clears it even when a refresh fails.
        /// </summary>
        private async void RefreshStatus_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ProductionUnit pu)
            {
                pu.IsBusy = true;
                try
                {
                    // The refreshes run one after another, and the completion ids are read from
                    // pu.WorkCards only after current works have been refreshed.
                    await BusinessContent.Default.RefreshCurrentWorksAsync(new[] { pu.Id });
                    await WorkCardHelper.RefreshCompletionsAsync(pu.WorkCards.Select(wc => wc.Id).ToList());
                    await BusinessContent.Default.RefreshWorkersAsync(pu.Id);
                }
                catch (Exception ex)
                {
                    // A failure in any step skips the remaining refreshes.
                    MessageDialog.Exception(this, ex);
                }
                finally
                {
                    pu.IsBusy = false;
                }
            }
        }

        private void ScrapMaterial_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var panel = new ScrapMaterialsBox();
            AppStatus.Default.ShowPopup(panel);
        }

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ProductionUnit pu)
            {
                pu.CurrentError = null;
            }
        }

        private void KeyMaterials_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ProductionUnit pu)
            {
                // Takes the ids of all the unit's work cards, not just the current one.
                var ids = pu.WorkCards.Select(wc => wc.Id).ToList();
                var viewer = new KeyMaterialsView { WorkCardIds = ids };
                AppStatus.Default.ShowPopup(viewer);
            }
        }

        private void KeyMaterialQC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ProductionUnit pu)
            {
                var reporter = new KeyMaterialQualityReportBox { ProductionUnit = pu };
                AppStatus.Default.ShowPopup(reporter);
            }
        }

        private void WorkReport_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ProductionLine != null && CurrentWorkCard != null && string.IsNullOrEmpty(CurrentWorkCard.ProcessMethod)
                && ReportWaitingTime <= 0 && !IsReporting;
        }

        private void WorkReport_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Execute can be raised without a fresh CanExecute query, so the reporting flag is
            // checked here again.
            if (IsReporting) { return; }
            if (ProductionLine is ProductionUnit pu && CurrentWorkCard is WorkCard wc)
            {
                if (!string.IsNullOrEmpty(wc.ProcessMethod))
                {
                    MessageDialog.Error("Unsupported process method.");
                    return;
                }

                // The enum's default value means piece-by-piece reporting; any other value except
                // ByBatch does nothing.
                switch (wc.TrackAccuracy)
                {
                    case default(MaterialTrackAccuracy):
                        WorkReportOne();
                        break;

                    case MaterialTrackAccuracy.ByBatch:
                        var reporter = new BatchWorkReportBox { ProductionUnit = pu, WorkCard = wc };
                        AppStatus.Default.ShowPopup(reporter);
                        break;
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // For example, 3000 becomes 2500, 2000 and so on down to 0 after six ticks;
            // InvalidateRequerySuggested makes WPF re-query CanExecute so the report command
            // re-enables without user input.
            ReportWaitingTime -= ReportWaitingInterval;
            CommandManager.InvalidateRequerySuggested();
            if (ReportWaitingTime <= 0)
            {
                timer.Stop();
            }
        }

        private async void WorkReportOne()
        {
            // Because this is async void, the handler's guard is not enough on its own, so both
            // the reporting flag and the cooldown are checked again here.
            if (IsReporting || ReportWaitingTime > 0) return;
            if (ProductionLine is ProductionUnit pu)
            {
                try
                {
                    // The flag is set before the first await, so a second click during the call is
                    // rejected.
                    IsReporting = true;
                    // Materials are refreshed only when the report returns true.
                    if (await BusinessContent.Default.WorkReportOneAsync(pu))
                    {
                        await pu.RefreshMaterials(false);
                    }

                    // The cooldown starts whatever the report returned, but an exception skips it,
                    // so reporting can be retried at once after an error.
                    ReportWaitingTime = 3000;
                    timer.Start();
                }
                catch (Exception ex)
                {
                    MessageDialog.Exception(this, ex);
                }
                finally
                {
                    // Cleared in finally, so a failed call never leaves reporting locked.
                    IsReporting = false;
                }
            }
        }

        private void ReceiveMaterial_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A modal dialog owned by the hosting window and centred on it; ShowDialog blocks
            // until the dialog closes.
            var dialog = new ReceiveMaterialDialog
            {
                Owner = Window.GetWindow(this),
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            dialog.ShowDialog();
        }
    }
}

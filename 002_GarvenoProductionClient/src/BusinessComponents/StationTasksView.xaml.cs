/*
 * Lists the production orders of a chosen production line or station one page at a time, filtered
 * by a filter that is saved between sessions, and shows the work cards of the selected order. Once
 * the control is loaded, a change to the selected unit or filter reloads page 0 through
 * RefreshTasks, and a change to the selected order reloads its work cards through
 * RefreshWorkCards. The first page comes from the Loaded handler. Routed commands start, pause,
 * abort and finish production, enabled by the order's status and the IsRunning flag. After success
 * they reload the work cards and ask BusinessContent to refresh its current works.
 */
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Garveno.ProductionClient.Models;
using Garveno.Client;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// StationTasksView.xaml 的交互逻辑
    /// </summary>
    public partial class StationTasksView : UserControl
    {
        /// <summary>
        /// Page size 10 is passed to the query as PageSize, and Assign replaces the contents with
        /// each fetched page.
        /// </summary>
        public PageCollection<ProductionOrder> ProductionOrders { get; } = new PageCollection<ProductionOrder>(10);
        /// <summary>
        /// Filled only by RefreshWorkCards, which empties it before each load.
        /// </summary>
        public ObservableCollection<WorkCard> WorkCards { get; } = new ObservableCollection<WorkCard>();

        public StationTasksView()
        {
            InitializeComponent();

            // init Sources
            ProductionUnits = [BusinessContent.Default.ProductionLine];
            // The production line comes first and the stations follow, so the default selection
            // below is the line itself.
            ProductionUnits.AddRange(BusinessContent.Default.ProductionStations);

            // This raises OnPropertyChanged, but IsLoaded is still false during construction, so
            // nothing is fetched yet; the first fetch happens in StationTasksView_Loaded.
            SelectedProductionUnit = ProductionUnits.FirstOrDefault();

            // "Today" has no Value, so it restricts by date only; the other two restrict by the
            // status arrays they carry.
            AllFilters =
            [
                new OptionItem { Name = "Today", Title = "Today" },
                new OptionItem { Name = "Active", Title = "Is Active", Value = new ProductionOrderStatus[] { 
                    ProductionOrderStatus.ProductionConfirmed, ProductionOrderStatus.MaterialClaiming, ProductionOrderStatus.MaterialReceived, ProductionOrderStatus.InProduction} },
                new OptionItem { Name = "Finished", Title = "Is Finished", Value = new ProductionOrderStatus[]{ ProductionOrderStatus.Finished } }
            ];

            // Restores the saved filter by Name; if nothing is saved or the name no longer
            // matches, falls back to index 1, the "Active" filter.
            CurrentFilter = AllFilters.FirstOrDefault(s => s.Name == Settings.Default.Get<string>("StationTasks_Filter")) ?? AllFilters[1];

            Loaded += StationTasksView_Loaded;
        }

        #region SelectedProductionUnit

        /// <summary>
        /// Changing this after load reloads the first page of orders.
        /// </summary>
        public ProductionUnit SelectedProductionUnit
        {
            get { return (ProductionUnit)GetValue(SelectedProductionUnitProperty); }
            set { SetValue(SelectedProductionUnitProperty, value); }
        }

        public static readonly DependencyProperty SelectedProductionUnitProperty =
            DependencyProperty.Register("SelectedProductionUnit", typeof(ProductionUnit), typeof(StationTasksView));

        #endregion

        #region SelectedProductionOrder

        /// <summary>
        /// Changing this after load reloads the work cards; RefreshTasks sets it after every
        /// successful page fetch.
        /// </summary>
        public ProductionOrder SelectedProductionOrder
        {
            get { return (ProductionOrder)GetValue(SelectedProductionOrderProperty); }
            set { SetValue(SelectedProductionOrderProperty, value); }
        }

        public static readonly DependencyProperty SelectedProductionOrderProperty =
            DependencyProperty.Register("SelectedProductionOrder", typeof(ProductionOrder), typeof(StationTasksView));

        #endregion

        public List<ProductionUnit> ProductionUnits { get; }

        #region FiltrationViewModel

        public List<OptionItem> AllFilters { get; }

        public OptionItem CurrentFilter
        {
            get { return (OptionItem)GetValue(CurrentFilterProperty); }
            set { SetValue(CurrentFilterProperty, value); }
        }

        public static readonly DependencyProperty CurrentFilterProperty =
            DependencyProperty.Register("CurrentFilter", typeof(OptionItem), typeof(StationTasksView));

        #endregion

        #region ProcessMethod

        /// <summary>
        /// Passed unchanged to the order query; changing it does not trigger a reload by itself.
        /// </summary>
        public string ProcessMethod
        {
            get { return (string)GetValue(ProcessMethodProperty); }
            set { SetValue(ProcessMethodProperty, value); }
        }

        public static readonly DependencyProperty ProcessMethodProperty =
            DependencyProperty.Register("ProcessMethod", typeof(string), typeof(StationTasksView));

        #endregion

        #region IsRefreshing

        /// <summary>
        /// Guard for RefreshTasks: a call made while one is in flight is dropped, not queued.
        /// </summary>
        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public static readonly DependencyProperty IsRefreshingProperty =
            DependencyProperty.Register("IsRefreshing", typeof(bool), typeof(StationTasksView));

        #endregion

        #region IsRunning

        /// <summary>
        /// Set by the start and abort operations; the CanExecute handlers read it to disable
        /// commands meanwhile.
        /// </summary>
        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        public static readonly DependencyProperty IsRunningProperty =
            DependencyProperty.Register("IsRunning", typeof(bool), typeof(StationTasksView));

        #endregion

        #region IsLoadingWorkCards

        public bool IsLoadingWorkCards
        {
            get { return (bool)GetValue(IsLoadingWorkCardsProperty); }
            set { SetValue(IsLoadingWorkCardsProperty, value); }
        }

        public static readonly DependencyProperty IsLoadingWorkCardsProperty =
            DependencyProperty.Register("IsLoadingWorkCards", typeof(bool), typeof(StationTasksView));

        #endregion

        #region ShowProductionUnits

        /// <summary>
        /// Defaults to true; when true and the whole line is selected, the query asks for
        /// line-level orders only.
        /// </summary>
        public bool ShowProductionUnits
        {
            get { return (bool)GetValue(ShowProductionUnitsProperty); }
            set { SetValue(ShowProductionUnitsProperty, value); }
        }

        public static readonly DependencyProperty ShowProductionUnitsProperty = DependencyProperty.Register(nameof(ShowProductionUnits), typeof(bool), typeof(StationTasksView), new PropertyMetadata(true));

        #endregion

        /// <summary>
        /// Loaded can fire again when the control is re-attached, so the first page is fetched only
        /// while the list is still empty, which keeps the current page otherwise.
        /// </summary>
        private void StationTasksView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ProductionOrders.Any())
                RefreshTasks(0);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == SelectedProductionUnitProperty)
            {
                if (IsLoaded)
                    RefreshTasks(0);
            }
            else if (e.Property == CurrentFilterProperty)
            {
                if (IsLoaded)
                    RefreshTasks(0);
            }
            else if (e.Property == SelectedProductionOrderProperty)
            {
                if (IsLoaded)
                    RefreshWorkCards();
            }
        }

        /// <summary>
        /// A call made while IsRefreshing is true is ignored, so a filter or unit change during a
        /// fetch is not picked up until the next change or page request.
        /// </summary>
        private async void RefreshTasks(int pageIndex)
        {
            if (IsRefreshing)
                return;
            var productionUnit = SelectedProductionUnit;
            if (productionUnit is null)
                return;

            try
            {
                IsRefreshing = true;

                // All three stay null when there is no filter, which leaves the query
                // unrestricted.
                DateTime? fromActualStartTime = null;
                DateTime? toActualFinishTime = null;
                ProductionOrderStatus[] statuses = null;
                var filter = CurrentFilter;
                if (filter != null)
                {
                    if (CurrentFilter?.Value is ProductionOrderStatus[] filterStatuses)
                    {
                        statuses = filterStatuses;
                    }
                    // For a day D the window runs from D 00:00:00 to D 23:59:59, the start of the
                    // next day minus one second.
                    if (CurrentFilter?.Name == "Today")
                    {
                        fromActualStartTime = DateTime.Today;
                        toActualFinishTime = DateTime.Today.AddDays(1).AddSeconds(-1);
                    }

                    // Saved before the query runs, so the choice is kept even if the fetch fails.
                    Settings.Default.Set("StationTasks_Filter", filter.Name);
                }

                bool isLineOnly = false;
                // Reference comparison with the shared line object; a station selection always
                // queries with isLineOnly false.
                if (productionUnit == BusinessContent.Default.ProductionLine && ShowProductionUnits)
                {
                    isLineOnly = true;
                }

                // Taken before the await so the same order can be reselected by Id after Assign
                // replaces the items.
                var selectedId = SelectedProductionOrder?.Id;

                var page = await ProductionOrderHelper.GetAsync(productionUnit.Id, statuses, ProcessMethod, fromActualStartTime, toActualFinishTime, isLineOnly, ProductionOrders.PageSize, pageIndex);
                // A null page leaves the current list and selection untouched.
                if (page != null)
                {
                    ProductionOrders.Assign(page);

                    if (selectedId.HasValue)
                    {
                        // Matching by Id keeps the user's selection across reloads even when the
                        // page holds new object instances.
                        var po = ProductionOrders.FirstOrDefault(o => o.Id == selectedId.Value);
                        if (po != null)
                        {
                            SelectedProductionOrder = po;
                            return;
                        }
                    }
                    // Falls back to the first order, or null for an empty page; setting the
                    // selection here is what reloads the work cards through OnPropertyChanged.
                    SelectedProductionOrder = ProductionOrders.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a dialog, and the finally block still clears IsRefreshing so
                // later refreshes can run.
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Dropped while another load is running; the list is cleared first so stale cards
        /// disappear during the await.
        /// </summary>
        private async void RefreshWorkCards()
        {
            if (IsLoadingWorkCards)
                return;
            try
            {
                IsLoadingWorkCards = true;
                WorkCards.Clear();

                // Needs both an order and a unit, otherwise the list stays empty.
                if (SelectedProductionOrder is ProductionOrder po && SelectedProductionUnit is ProductionUnit productionUnit)
                {
                    var wcs = await WorkCardHelper.GetListAsync(po.Id, productionUnit.Id);
                    // Cleared again after the await, just before the new cards are added.
                    WorkCards.Clear();
                    if (wcs != null)
                        WorkCards.AddRange(wcs);
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                IsLoadingWorkCards = false;
            }
        }

        #region Command

        /// <summary>
        /// The pagination parameter names its data source: orders are fetched for the requested
        /// page, while work cards are reloaded whole and the page index is ignored.
        /// </summary>
        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is PaginationParameter pp)
            {
                if (pp.DataSource == ProductionOrders)
                {
                    RefreshTasks(pp.PageIndex);
                }
                else if (pp.DataSource == WorkCards)
                {
                    RefreshWorkCards();
                }
            }
        }

        private void AbortProduction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only for an order in production and while no start or abort is running.
            e.CanExecute = !IsRunning && SelectedProductionOrder?.Status == ProductionOrderStatus.InProduction;
        }

        private void AbortProduction_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Status is checked again because the selection may change between CanExecute and
            // execution.
            if (SelectedProductionOrder is ProductionOrder po && po.Status == ProductionOrderStatus.InProduction)
            {
                OperationAuthorizationDialog dlg = new OperationAuthorizationDialog
                {
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ShowInTaskbar = false,
                    Message = "Are you sure you want to abort the production of this production order?"
                };
                bool? dialogResult = dlg.ShowDialog();
                // Only an explicit true result proceeds; cancel or closing the dialog (false or
                // null) does nothing.
                if(dialogResult.HasValue && dialogResult.Value)
                    AbortProduction(po);
            }
        }

        private async void AbortProduction(ProductionOrder productionOrder)
        {
            // Checked again because the order's status may change while the authorization dialog
            // is open.
            if (productionOrder.Status != ProductionOrderStatus.InProduction)
            {
                MessageDialog.Error("This operation is not supported by the current status.", productionOrder.Number);
                return;
            }
            if (IsRunning)
                return;
            try
            {
                IsRunning = true; 
                var result = await ProductionOrderHelper.AbortProductionAsync(productionOrder.Id);
                if (result)
                {
                    // Only the local object is marked Finished; the order list is not reloaded.
                    productionOrder.Status = ProductionOrderStatus.Finished;
                    if (SelectedProductionOrder == productionOrder)
                    {
                        RefreshWorkCards();    // 未开始生产的任务不可见            
                    }
                    // Called with no unit ids, unlike pause and start, which pass their units.
                    BusinessContent.Default.RefreshCurrentWorks();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                IsRunning = false;
            }
        }

        private void FinishProductionJob_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Besides being in production, the order must use batch material tracking.
            e.CanExecute = !IsRunning && SelectedProductionOrder?.Status == ProductionOrderStatus.InProduction && SelectedProductionOrder.TrackAccuracy == MaterialTrackAccuracy.ByBatch;
        }

        private void FinishProductionJob_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var productionOrder = SelectedProductionOrder;
            if (productionOrder != null && productionOrder.Status == ProductionOrderStatus.InProduction && productionOrder.TrackAccuracy == MaterialTrackAccuracy.ByBatch)
            {
                // 无论是SFC还是Batch，结束生产时的作业提交都是Batch
                var pu = BusinessContent.Default.ProductionStations.SelectMany(ps => ps.WorkCards, (ps, wc) => new { ps, wc })
                    .Where(a => a.wc.ProductionOrderId == productionOrder.Id && a.wc.IsEndPoint)
                    .Select(a => a.ps)
                    .FirstOrDefault();

                if(pu != null)
                {
                    BatchWorkReportBox box = new BatchWorkReportBox { ProductionUnit = pu, WorkCard = pu.WorkCards.FirstOrDefault(wc => wc.ProductionOrderId == productionOrder.Id && wc.IsEndPoint) };
                    AppStatus.Default.ShowPopup(box);
                }
                else
                    MessageDialog.Error("The production order is not currently produced on this production line.");
            }
        }

        private void PauseProduction_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same gate as abort; pausing itself never sets IsRunning.
            e.CanExecute = !IsRunning && SelectedProductionOrder?.Status == ProductionOrderStatus.InProduction;
        }

        private void PauseProduction_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedProductionOrder is ProductionOrder po && SelectedProductionUnit is ProductionUnit pu)
            {
                if (po.Status != ProductionOrderStatus.InProduction)
                {
                    MessageDialog.Error("This operation is not supported by the current status.", "Pause Production");
                    return;
                }
                // Looks only at the loaded cards, which belong to the selected order and unit; at
                // least one must be in production.
                if (!WorkCards.Any(wc => wc.Status == WorkCardStatus.InProduction))
                {
                    MessageDialog.Error("This operation is not supported by the current status.", "Pause Production");
                    return;
                }

                // PauseProduction runs only if the user confirms.
                MessageDialog.ConfirmToDo("Are you sure you want to pause this production order?", () => PauseProduction(po, pu), null, false);
            }
        }

        /// <summary>
        /// Has no IsRunning guard; on success it shows a toast, reloads the work cards, and
        /// refreshes current works for this one unit only.
        /// </summary>
        private async void PauseProduction(ProductionOrder productionOrder, ProductionUnit productionUnit)
        {
            try
            {
                await WorkCardHelper.PauseAsync(productionOrder.Id, productionUnit.Id);
                Toast.Default.Information("The pause operation was successful.", productionOrder.Number);
                RefreshWorkCards();
                BusinessContent.Default.RefreshCurrentWorks(new[] { productionUnit.Id });
            }
            catch (Exception ex)
            {
                // Failures are reported under the "Pause Production" title, and nothing is
                // reloaded.
                MessageDialog.Exception(this, ex, "Pause Production");
            }
        }

        private void IntoOperation_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Allowed for any order status listed in StatusCanStartProduction, while nothing else
            // is running.
            e.CanExecute = !IsRunning && SelectedProductionOrder is ProductionOrder po && ProductionOrderHelper.StatusCanStartProduction.Contains(po.Status);
        }

        private void IntoOperation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedProductionOrder is ProductionOrder po && SelectedProductionUnit is ProductionUnit pu)
            {
                if (!ProductionOrderHelper.StatusCanStartProduction.Contains(po.Status))
                {
                    MessageDialog.Error("This operation is not supported by the current status.", "Into Operation");
                    return;
                }
                // At least one loaded work card must be in a startable state, as listed in
                // StatusCanBeStart.
                if (!WorkCards.Any(wc => WorkCardHelper.StatusCanBeStart.Contains(wc.Status)))
                {
                    MessageDialog.Error("There is no work card to start.", "Into Operation");
                    return;
                }

                // Starts production on the selected unit only, wrapped in a one-element
                // collection.
                MessageDialog.ConfirmToDo("Are you sure you want to start production of this task?", () => StartProduction(po, [pu]), "Into Operation", false);
            }
        }

        private async void StartProduction(ProductionOrder productionOrder, IEnumerable<ProductionUnit> productionUnits)
        {
            // Checked again since the confirmation runs later than the CanExecute check.
            if(! ProductionOrderHelper.StatusCanStartProduction.Contains(productionOrder.Status))
            {
                MessageDialog.Error("This operation is not supported by the current status.", productionOrder.Number);
                return;
            }
            if (IsRunning)
                return;
            try
            {
                IsRunning = true;
                // Ids are collected before the await so the same units are refreshed after a
                // successful start.
                List<int> productionUnitIds = productionUnits.Select(pu => pu.Id).ToList();

                bool started = await ProductionOrderHelper.StartProductionAsync(productionOrder, productionUnits);
                if(started)
                {
                    // Only the local object changes status; the list is not reloaded, so the card
                    // reload below shows the newly started cards.
                    productionOrder.Status = ProductionOrderStatus.InProduction;
                    if (SelectedProductionOrder == productionOrder)
                    {
                        RefreshWorkCards();    // 未开始生产的任务不可见            
                    }
                    BusinessContent.Default.RefreshCurrentWorks(productionUnitIds);
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                IsRunning = false;
            }
        }

        #endregion
    }
}

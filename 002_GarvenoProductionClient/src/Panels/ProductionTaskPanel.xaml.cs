/*
 * Code-behind for a panel that lists production orders for the current production line, page by
 * page and filtered by status. It also shows the work card materials and work cards of the
 * selected order. Changing the view type reloads the orders, and changing the selected order
 * reloads its materials. Each load is stamped with a version counter so that a result arriving
 * after a newer request is dropped. Orders are watched for IsSelected changes to keep
 * SelectedProductionOrders current. Command handlers confirm production, generate material claims
 * and open popups for returning or supplementing materials, updating order status locally on
 * success.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.BusinessComponents;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Garveno.ProductionClient.Panels
{
    /// <summary>生产任务面板</summary>
    public partial class ProductionTaskPanel
    {
        /// <summary>
        /// Dependency properties let the XAML bind to these values, and OnPropertyChanged reacts to
        /// changes of the view type and of the selected order.
        /// </summary>
        public static readonly DependencyProperty SelectedViewTypeProperty = DependencyProperty.Register(nameof(SelectedViewType), typeof(ViewTypeInfo), typeof(ProductionTaskPanel));
        public static readonly DependencyProperty IsLoadingProductionOrdersProperty = DependencyProperty.Register(nameof(IsLoadingProductionOrders), typeof(bool), typeof(ProductionTaskPanel));
        public static readonly DependencyProperty IsLoadingMaterialsProperty = DependencyProperty.Register(nameof(IsLoadingMaterials), typeof(bool), typeof(ProductionTaskPanel));
        public static readonly DependencyProperty SelectedProductionOrderProperty = DependencyProperty.Register(nameof(SelectedProductionOrder), typeof(ProductionOrder), typeof(ProductionTaskPanel));
        public static readonly DependencyProperty SelectedProductionOrdersProperty = DependencyProperty.Register(nameof(SelectedProductionOrders), typeof(List<ProductionOrder>), typeof(ProductionTaskPanel));

        /// <summary>
        /// Incremented by each order refresh; a running load compares the value it captured with
        /// the current one to learn whether a newer load has started since.
        /// </summary>
        private int loadingProductionOrdersVersion;
        /// <summary>
        /// Same scheme for the materials and work cards of the selected order.
        /// </summary>
        private int loadingMaterialsVersion;

        /// <summary>页面集合显示类型</summary>
        public List<ViewTypeInfo> ViewTypes { get; }
        /// <summary>当前选定的工单集合显示类型</summary>
        public ViewTypeInfo SelectedViewType { get => (ViewTypeInfo)GetValue(SelectedViewTypeProperty); set => SetValue(SelectedViewTypeProperty, value); }
        /// <summary>是否正在加载工单</summary>
        public bool IsLoadingProductionOrders { get => (bool)GetValue(IsLoadingProductionOrdersProperty); set => SetValue(IsLoadingProductionOrdersProperty, value); }
        /// <summary>是否正在加载物料</summary>
        public bool IsLoadingMaterials { get => (bool)GetValue(IsLoadingMaterialsProperty); set => SetValue(IsLoadingMaterialsProperty, value); }
        /// <summary>当前选定的工单</summary>
        public ProductionOrder SelectedProductionOrder { get => (ProductionOrder)GetValue(SelectedProductionOrderProperty); set => SetValue(SelectedProductionOrderProperty, value); }
        /// <summary>工单的集合</summary>
        public PageCollection<ProductionOrder> ProductionOrders { get; } = new PageCollection<ProductionOrder>(10);
        /// <summary>工卡物料集合</summary>
        public ObservableCollection<WorkCardMaterial> WorkCardMaterials { get; } = new ObservableCollection<WorkCardMaterial>();
        /// <summary>工作卡集合</summary>
        public ObservableCollection<WorkCard> WorkCards { get; } = new ObservableCollection<WorkCard>();
        /// <summary>普通物料集合视图</summary>
        public ICollectionView NormalMaterials { get; }
        /// <summary>小配件物料集合视图</summary>
        public ICollectionView SmallPieceMaterials { get; }

        /// <summary>选定的工单的集合</summary>
        public List<ProductionOrder> SelectedProductionOrders { get => (List<ProductionOrder>)GetValue(SelectedProductionOrdersProperty); set => SetValue(SelectedProductionOrdersProperty, value); }

        /// <summary>默认构造</summary>
        public ProductionTaskPanel()
        {
            // Setting SelectedViewType below already starts a load through OnPropertyChanged; if
            // that load has not filled ProductionOrders by the time Loaded fires, a second load
            // starts and the first drops its result.
            this.Loaded += ProductionTaskPanel_Loaded;

            // The All entry has no Tag, which RefreshProductionOrdersAsync treats as every status;
            // each other entry tags a one-element status array.
            ViewTypes = new List<ViewTypeInfo>
            {
                new ViewTypeInfo { Name = "All", Title = "All"},
                new ViewTypeInfo { Name = "Dispatched", Title = "Dispatched", Tag=  new[]{ ProductionOrderStatus.Dispatched} },
                new ViewTypeInfo { Name = "Confirmed", Title = "Confirmed", Tag=  new[]{ProductionOrderStatus.ProductionConfirmed}},
                new ViewTypeInfo { Name = "MaterialClaiming", Title = "MaterialClaiming", Tag=  new[]{ ProductionOrderStatus.MaterialClaiming} },
                new ViewTypeInfo { Name = "MaterialReceived", Title = "MaterialReceived", Tag=  new[]{ ProductionOrderStatus.MaterialReceived} },
                new ViewTypeInfo { Name = "InProduction", Title = "InProduction", Tag=  new[]{ ProductionOrderStatus.InProduction} },
                new ViewTypeInfo { Name = "Cancelled", Title = "Cancelled", Tag=  new[]{ ProductionOrderStatus.Cancelled} },
                new ViewTypeInfo { Name = "Finished", Title = "Finished", Tag=  new[]{ ProductionOrderStatus.Finished} },
            };

            // Restores the last used view by name; a missing or unknown name falls back to the
            // first entry, All.
            var filter = Settings.Default.Get<string>("TasksTypeFilter");
            this.SelectedViewType = ViewTypes.FirstOrDefault(vt => vt.Name == filter) ?? ViewTypes.First();

            // The default view is the one any binding straight to WorkCardMaterials uses, so this
            // filter applies there too.
            NormalMaterials = CollectionViewSource.GetDefaultView(WorkCardMaterials);
            NormalMaterials.Filter = wc => (wc is WorkCardMaterial wcm && !wcm.IsSmallPiece);

            // A separate CollectionViewSource gives a second, independent view over the same
            // collection, so the two filters split the materials by IsSmallPiece without
            // interfering.
            var cvs = new CollectionViewSource { Source = WorkCardMaterials };
            SmallPieceMaterials = cvs.View;
            SmallPieceMaterials.Filter = wc => (wc is WorkCardMaterial wcm && wcm.IsSmallPiece);
            // Called last so the XAML bindings find ViewTypes and both collection views already
            // set, since these get-only properties raise no change notification.
            InitializeComponent();
        }

        /// <summary>控制加载的时候进行初始化</summary>
        private void ProductionTaskPanel_Loaded(object sender, RoutedEventArgs e)
        {
            //加载的时候开始刷新工单
            if (!ProductionOrders.Any()) RefreshProductionOrders();
        }

        /// <summary>
        /// Reacts to the panel's own dependency properties after the base handling; all other
        /// properties pass through unchanged.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == SelectedViewTypeProperty)
            {
                // Reloads from page 0 on every view type change, including the first assignment in
                // the constructor.
                RefreshProductionOrders();
            }
            else if (e.Property == SelectedProductionOrderProperty)
            {
                // Also runs when the selection becomes null, which empties both lists without a
                // server call.
                RefreshMaterials();//选择工单变化之后需要刷新物料集合
            }
        }

        #region 获取工单和物料
        /// <summary>刷新工单集合</summary>
        private async void RefreshProductionOrders(int pageIndex = 0)
        {
            // A request made while a load is running starts a new load, and the earlier one drops
            // its result.
            var version = ++loadingProductionOrdersVersion;
            // Errors are shown in a dialog here because this async void method has no caller that
            // could observe them.
            try
            {
                // Set on every start, but only the newest load clears it in finally, so the
                // indicator stays on while a newer load is still running.
                IsLoadingProductionOrders = true;
                await RefreshProductionOrdersAsync(pageIndex);
            }
            catch (Exception ex) { MessageDialog.Exception(this, ex); }
            finally
            {
                if (version == loadingProductionOrdersVersion) IsLoadingProductionOrders = false;
            }
        }
        /// <summary>异步刷新工单</summary>
        private async Task RefreshProductionOrdersAsync(int pageIndex = 0)
        {
            // With no view type there is nothing to query; the caller still clears the loading
            // flag.
            if (SelectedViewType == null) return;
            // Reads the stamp set by RefreshProductionOrders without incrementing it, so it still
            // matches after the await only if no newer request came in.
            var version = loadingProductionOrdersVersion;

            var tags = SelectedViewType.Tag as ProductionOrderStatus[];//视图类型的标签指的是需要查询的状态
            // A missing or empty Tag, as on the All view, means all seven statuses listed here.
            if (tags == null || !tags.Any()) tags = new[] { ProductionOrderStatus.Dispatched, ProductionOrderStatus.ProductionConfirmed, ProductionOrderStatus.MaterialClaiming, ProductionOrderStatus.MaterialReceived, ProductionOrderStatus.InProduction,ProductionOrderStatus.Cancelled,ProductionOrderStatus.Finished };//没有特定条件的放在这里

            // Fetches one page for the current production line, using the page size fixed on the
            // PageCollection, 10.
            var data = await ProductionOrderHelper.GetAsync(BusinessContent.Default.ProductionLine.Id, tags, pageSize: ProductionOrders.PageSize, pageIndex: pageIndex);
            // A newer request has started; returning here keeps this stale page from overwriting
            // it and also skips saving the filter.
            if (version != loadingProductionOrdersVersion) return;
            // A null result leaves the current page, its handlers and the selection summary
            // untouched.
            if (data != null)
            {
                //先取消选定的集合
                foreach (var it in ProductionOrders) it.PropertyChanged -= ProductionOrder_PropertyChanged;

                // Old orders were unhooked above, so once they leave the page they no longer
                // update the selection summary.
                ProductionOrders.Assign(data);

                //重新监控选定的集合
                foreach (var it in ProductionOrders) it.PropertyChanged += ProductionOrder_PropertyChanged;

                //启用一次选择化的属性进行触发
                RefreshSelectionSummary();
            }

            // The view name is saved even when the query returned null, but not when it threw.
            if (SelectedViewType != null)
                Settings.Default.Set("TasksTypeFilter", SelectedViewType.Name);//保存视图设置
        }

        /// <summary>刷新物料集合</summary>
        private async void RefreshMaterials()
        {
            // A selection change made during a load starts a new load, and the earlier one drops
            // its result.
            var version = ++loadingMaterialsVersion;
            try
            {
                // Same rule as for orders: only the newest materials load turns this flag off
                // again.
                IsLoadingMaterials = true;
                await RefreshMaterialsAsync();
            }
            catch (Exception ex) { MessageDialog.Exception(this, ex); }
            finally
            {
                if (version == loadingMaterialsVersion) IsLoadingMaterials = false;
            }
        }
        /// <summary>异步刷新物料</summary>
        private async Task RefreshMaterialsAsync()
        {
            // The order is read once, so this load stays tied to it; the version checks after each
            // await detect a newer selection.
            var po = this.SelectedProductionOrder;
            var version = loadingMaterialsVersion;
            if (po != null)
            {
                var data = await WorkCardMaterialHelper.GetPageAsync(po.Id);
                if (version != loadingMaterialsVersion) return;
                // Cleared only after the fetch returns, so the previous order's materials stay
                // visible while loading; a null result leaves the list empty.
                WorkCardMaterials.Clear();
                if (data != null) WorkCardMaterials.AddRange(data.Rows);

                // Work cards are requested only after the materials are applied, with a second
                // version check after this await.
                var wcs = await WorkCardHelper.GetPageAsync(po.Id);
                if (version != loadingMaterialsVersion) return;
                WorkCards.Clear();
                if (wcs != null) WorkCards.AddRange(wcs.Rows);
            }
            else
            {
                WorkCardMaterials.Clear();
                WorkCards.Clear();
            }
        }
        #endregion

        #region 命令
        /// <summary>
        /// Reloads the page currently shown instead of going back to page 0.
        /// </summary>
        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e) => RefreshProductionOrders(ProductionOrders.PageIndex);
        private async void GenerateMaterialClaim_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only ticked orders in ProductionConfirmed state go into the claim; ticked orders in
            // any other state are left out without notice.
            var confirmedOrders = ProductionOrders.Where(po => po.IsSelected && po.Status == ProductionOrderStatus.ProductionConfirmed).ToList();
            if (confirmedOrders.Any())
            {
                // Asks for confirmation in a message box owned by the panel's window; choosing
                // Cancel does nothing.
                if (MessageBox.Show(Window.GetWindow(this), Lang.Current.GetText("Are you sure generate material claim?"), Lang.Current.GetText("Generate Material Claim"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    try
                    {
                        // One claim is generated for all the chosen order ids in a single call.
                        var mc = await MaterialClaimHelper.GenerateAsync(confirmedOrders.Select(po => po.Id).ToList());
                        if (mc != null)
                        {
                            // On a non-null result the orders are moved to MaterialClaiming
                            // locally without a reload, and the claim number is shown in a toast.
                            confirmedOrders.ForEach(po => { po.Status = ProductionOrderStatus.MaterialClaiming; });
                            MessageHost.Default.AddMessage(MessageLevel.Information, mc.Number, "Generate Material Claim Success.", MessageBehaviour.Toast);
                        }
                    }
                    catch (Exception ex) { MessageDialog.Exception(this, ex); }
                }
            }
            else MessageDialog.Error("Please select one or more production orders.", "Generate Material Claim");
        }
        /// <summary>
        /// Enabled when at least one order is ticked, whatever its status; the status filter is
        /// applied in the handler.
        /// </summary>
        private void GenerateMaterialClaim_CanExecute(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = SelectedProductionOrders?.Any() == true;
        /// <summary>
        /// Returning materials needs an enabled selected order that is in production, cancelled or
        /// finished.
        /// </summary>
        private void ReturnMaterial_CanExecute(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = SelectedProductionOrder?.IsEnabled == true && (SelectedProductionOrder.Status == ProductionOrderStatus.InProduction || SelectedProductionOrder.Status == ProductionOrderStatus.Cancelled || SelectedProductionOrder.Status == ProductionOrderStatus.Finished);
        /// <summary>
        /// The popup is created with no arguments; the selected order is not passed to it here.
        /// </summary>
        private void ReturnMaterial_Executed(object sender, ExecutedRoutedEventArgs e) { AppStatus.Default.ShowPopup(new ReturnMaterialsBox()); }
        private async void ProductionConfirm_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var po = this.SelectedProductionOrder;
            // Acts only on the single selected order, only while it is still Dispatched, and only
            // after the user confirms.
            if (po != null && po.Status == ProductionOrderStatus.Dispatched && MessageBox.Show(Window.GetWindow(this), Lang.Current.GetText("Are you sure confirm these production orders to production?"), Lang.Current.GetText("Production Confirm"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                try
                {
                    // A false result is shown as an error and leaves the local status unchanged.
                    if (await ProductionOrderHelper.ConfirmProductionAsync(new[] { po.Id }))
                    {
                        po.Status = ProductionOrderStatus.ProductionConfirmed;
                        MessageDialog.Information("Successful operation.");
                    }
                    else MessageDialog.Error("Unknown Error.");
                }
                catch (Exception ex) { MessageDialog.Exception(this, ex); }
            }
        }
        /// <summary>
        /// Requires an enabled selected order that is still Dispatched, matching the check in the
        /// handler.
        /// </summary>
        private void ProductionConfirm_CanExecute(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = SelectedProductionOrder?.IsEnabled == true && SelectedProductionOrder.Status == ProductionOrderStatus.Dispatched;
        private void MaterialSupplement_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var po = this.SelectedProductionOrder;
            if (po != null)
            {
                // Repeats the status check of MaterialSupplement_CanExecute before opening the
                // popup.
                if (po.Status == ProductionOrderStatus.MaterialClaiming || po.Status == ProductionOrderStatus.MaterialReceived || po.Status == ProductionOrderStatus.InProduction)
                {
                    // The popup receives the selected order as a one-element list.
                    var box = new SupplementMaterialsBox { ProductionOrders = new List<ProductionOrder> { po } };
                    AppStatus.Default.ShowPopup(box);
                }
                else MessageDialog.Error("This operation is not supported by the current status.");
            }
        }
        /// <summary>
        /// Enabled for the three statuses in which supplementing is allowed; a null selection gives
        /// false for each comparison.
        /// </summary>
        private void MaterialSupplement_CanExecute(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = SelectedProductionOrder?.Status == ProductionOrderStatus.MaterialClaiming || SelectedProductionOrder?.Status == ProductionOrderStatus.MaterialReceived || SelectedProductionOrder?.Status == ProductionOrderStatus.InProduction;
        private void GoToPage_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Any parameter that is not a PaginationParameter is ignored.
            if (e.Parameter is PaginationParameter pp) RefreshProductionOrders(pp.PageIndex);
        }
        private void DataGridRowPreviewMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            // Row mouse handling is delegated to a shared helper.
            UIHelper.DataGridRowPreviewMouseDownHandler(sender, e);
        }
        private void Select_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles the tick; ProductionOrder_PropertyChanged then rebuilds
            // SelectedProductionOrders.
            if (e.Parameter is ProductionOrder po) po.IsSelected = !po.IsSelected;
        }
        #endregion

        #region 选择集合
        /// <summary>SelectedPropertyChanged</summary>
        private void ProductionOrder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes matter; the string must match the property name that
            // ProductionOrder raises.
            if(e.PropertyName == "IsSelected")
            {
                RefreshSelectionSummary();
            }
        }
        /// <summary>刷新选择集合</summary>
        private void RefreshSelectionSummary()
        {
            // A new list is assigned on each call instead of changing the old one, so the
            // dependency property sees a new value and its bindings are notified.
            SelectedProductionOrders = ProductionOrders.Where(r => r.IsSelected).ToList();
        }
        #endregion
    }
}

/*
 * Lets an operator report a repair batch against the repair work card of one production unit. A
 * unit is picked on load, after business content finishes initializing, or when active cards
 * change while the panel has no card in production. The unit's first card whose process method
 * matches RepairFlag becomes WorkCard, and each change of card clears the scanned products and
 * rebuilds the material list from the card's material and its bill of materials, then fetches
 * line-side stock. Scanned tracking numbers add stocked products of the card's production order,
 * and Finish reports product ids and positive material quantities, then resets quantities and
 * refreshes stock. waitingVersion is shared by LoadMaterials and RefreshLineSideQuantityAsync so
 * that only the newest load writes rows and clears IsWaiting.
 */
using Garveno.Client;
using Garveno.ProductionClient;
using Garveno.ProductionClient.BusinessComponents;
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using Garveno.ProductionClient.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

// 维修工序
namespace Garveno.ProductionClient.Panels
{
    // 维修面板
    public partial class RepairPanel : UserControl
    {
        // 流程参数
        private const string RepairFlag = "WX";

        /// <summary>
        /// Raised by each LoadMaterials call; async steps capture it and compare after each await,
        /// dropping their results if it moved. Example: a load for card A captures 1, a load for
        /// card B raises it to 2; when A's material lookup returns, 1 differs from 2, so A adds no
        /// rows and its finally block leaves IsWaiting to B.
        /// </summary>
        private int waitingVersion;

        #region
        // 等待标志
        public static readonly DependencyProperty IsWaitingProperty =
            WaitingBox.IsWaitingProperty.AddOwner(typeof(RepairPanel));

        // 线体是否正在加载
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(RepairPanel));

        // 线体
        public static readonly DependencyProperty ProductionUnitProperty =
            DependencyProperty.Register(nameof(ProductionUnit), typeof(ProductionUnit), typeof(RepairPanel));

        // 过站条码
        public static readonly DependencyProperty WorkCardProperty =
            DependencyProperty.Register(nameof(WorkCard), typeof(WorkCard), typeof(RepairPanel));

        // 选中的物料
        public static readonly DependencyProperty SelectedMaterialProperty =
            DependencyProperty.Register(nameof(SelectedMaterial), typeof(LineSideMaterialQuantity), typeof(RepairPanel));
        #endregion

        public RepairPanel()
        {
            this.InitializeComponent();

            // Barcode and business-content subscriptions are made in Loaded and removed in
            // Unloaded, so the panel receives no scans or collection events while it is not
            // loaded.
            this.Loaded += RepairPanel_Loaded;
            this.Unloaded += RepairPanel_Unloaded;
        }

        // 等待标志
        public bool IsWaiting
        {
            get { return (bool)this.GetValue(IsWaitingProperty); }
            set { this.SetValue(IsWaitingProperty, value); }
        }

        // 线体是否正在加载
        public bool IsLoading
        {
            get { return (bool)this.GetValue(IsLoadingProperty); }
            set { this.SetValue(IsLoadingProperty, value); }
        }

        // 线体
        public ProductionUnit ProductionUnit
        {
            get { return (ProductionUnit)this.GetValue(ProductionUnitProperty); }
            set { this.SetValue(ProductionUnitProperty, value); }
        }

        // 过站条码
        public WorkCard WorkCard
        {
            get { return (WorkCard)this.GetValue(WorkCardProperty); }
            set { this.SetValue(WorkCardProperty, value); }
        }

        // 选中的线边物料
        public LineSideMaterialQuantity SelectedMaterial
        {
            get { return (LineSideMaterialQuantity)this.GetValue(SelectedMaterialProperty); }
            set { this.SetValue(SelectedMaterialProperty, value); }
        }

        // 投产料单产品
        public ObservableCollection<Product> Products { get; } = new ObservableCollection<Product>();

        // 投产物料
        public ObservableCollection<LineSideMaterialQuantity> Materials { get; } = new ObservableCollection<LineSideMaterialQuantity>();

        /// <summary>
        /// Setting ProductionUnit cascades: RefreshWorkCard assigns WorkCard, which re-enters this
        /// method under WorkCardProperty and reloads materials. WPF raises no change when the same
        /// object is set again, so re-selecting the same card does not reload.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == ProductionUnitProperty)
            {
                // The subscription moves from the old unit to the new one; without the removal,
                // card changes on a unit no longer shown would still reassign WorkCard.
                if (e.OldValue is ProductionUnit oldUnit)
                    oldUnit.WorkCards.CollectionChanged -= WorkCards_CollectionChanged;

                if (e.NewValue is ProductionUnit newUnit)
                    newUnit.WorkCards.CollectionChanged += WorkCards_CollectionChanged;

                this.RefreshWorkCard();
            }
            else if (e.Property == WorkCardProperty)
            {
                // Scanned products belong to the previous card's production order, so they are
                // dropped on every card change, including a change to null.
                this.Products.Clear();
                this.LoadMaterials();
            }
        }

        // 面板加载
        private void RepairPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // A unit assigned before the panel loads is kept; only an empty binding gets the
            // default.
            if (this.ProductionUnit == null)
                this.ProductionUnit = this.FindDefaultProductionUnit();

            BarcodeHelper.RegisterBarcodeMonitor(this.OnBarcodeInput, false);
            // Handlers are attached on each Loaded and detached on each Unloaded, so repeated load
            // cycles do not stack subscriptions.
            BusinessContent.Default.ActiveWorkCards.CollectionChanged += ActiveWorkCards_CollectionChanged;
            BusinessContent.Default.InitializationFinished += BusinessContent_InitializationFinished;
        }

        // 面板卸载
        private void RepairPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.UnregisterBarcodeMonitor(this.OnBarcodeInput);
            BusinessContent.Default.ActiveWorkCards.CollectionChanged -= ActiveWorkCards_CollectionChanged;
            BusinessContent.Default.InitializationFinished -= BusinessContent_InitializationFinished;
        }

        // 内容初始化完成
        private void BusinessContent_InitializationFinished(object sender, EventArgs e)
        {
            // If the stations list is still empty on load, FindDefaultProductionUnit returns null;
            // this retries once initialization ends, again only when no unit is set.
            if (this.ProductionUnit == null)
                this.ProductionUnit = this.FindDefaultProductionUnit();
        }

        // 查找指定的线体（第一个正在维修的线体）
        private ProductionUnit FindDefaultProductionUnit()
        {
            // Pairs each station with each of its cards and takes the station of the first
            // in-production card whose method equals RepairFlag, ignoring case. With none, it
            // falls back to the first station, and to null when there are no stations. Example: S1
            // has no repair card and S2 has one in production, so S2 is returned.
            return BusinessContent.Default.ProductionStations.SelectMany(pu => pu.WorkCards, (pu, wc) => new { pu, wc })
                        .Where(pair => pair.wc.Status == WorkCardStatus.InProduction && string.Equals(pair.wc.ProcessMethod, RepairFlag, StringComparison.OrdinalIgnoreCase))
                        .Select(pair => pair.pu)
                        .FirstOrDefault() ?? BusinessContent.Default.ProductionStations.FirstOrDefault();
        }

        // 完成
        private void Finish_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A null card makes the comparison null against InProduction, which is false, so
            // Finish is disabled.
            e.CanExecute = this.WorkCard?.Status == WorkCardStatus.InProduction;
        }

        // 完成
        private void Finish_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reports the panel's repair card, the one Finish_CanExecute checks and the scanned
            // products and listed materials belong to.
            if (this.WorkCard is WorkCard workCard && workCard.Status == WorkCardStatus.InProduction)
            {
                // Products with an id of zero or below are not reported; with no positive id the
                // batch is refused before any confirmation.
                var productIds = this.Products.Where(pt => pt.Id > 0).Select(pt => pt.Id).ToList();
                if (!productIds.Any())
                {
                    MessageDialog.Error("Please enter at least one product to be repaired.");
                    return;
                }

                // Rows left at zero are not reported; an empty material list still goes through to
                // confirmation.
                var materials = this.Materials.Where(mt => mt.Quantity > 0).Select(mt => new MaterialUsage { MaterialId = mt.MaterialId, Quantity = mt.Quantity }).ToList();

                // Card, unit and both lists are captured now, so the confirmation callback reports
                // these values even if the panel's unit or card changes before it runs.
                var unit = this.ProductionUnit;

                MessageDialog.ConfirmToDo("Are you sure you want to complete this repair batch?", () => Finish(workCard, unit, productIds, materials));
            }
        }

        // 完成
        private async void Finish(WorkCard workCard, ProductionUnit productionUnit, List<int> repairProductIds, List<MaterialUsage> materials)
        {
            try
            {
                // Only a true result clears the products, zeroes the quantities and refreshes
                // stock; a false result keeps the entries so the operator can retry.
                if (await BusinessContent.Default.WorkReportRepairAsync(productionUnit, workCard, repairProductIds, materials))
                {
                    this.Products.Clear();
                    foreach (var mt in this.Materials)
                        mt.Quantity = 0;

                    await RefreshLineSideQuantityAsync();

                    // Finish_CanExecute depends on card status, which WPF does not observe, so the
                    // command manager is asked to re-query every command's state.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Garveno.Client.Models.ApiException ex)
            {
                // The exception message is used as a text key for the current language, and the
                // error code chooses the toast's level, tagged with the unit's code.
                string msg = Lang.Current.GetText(ex.Message);
                MessageHost.Default.AddMessage(ErrorCodes.GetErrorLevel(ex.ErrorCode), productionUnit.Code, msg, MessageBehaviour.Toast);
            }
            catch (Exception ex)
            {
                MessageHost.Default.AddMessage(ex, MessageBehaviour.Toast);
            }
        }

        // 数量减少
        private void CalculatorSubtract_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is MaterialQuantity m)
                m.Quantity = Math.Max(0, m.Quantity - 1);
        }

        // 数量增加
        private void CalculatorAddition_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is MaterialQuantity m)
                m.Quantity += 1;
        }

        // 切换小键盘
        private void ToggleKeyboard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is MaterialQuantity m)
            {
                var dlg = new NumericKeyboardDialog
                {
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Title = m.MaterialCode,
                    Message = string.Format("{0}\n{1}", m.MaterialName, m.MaterialSpec),
                    Value = m.Quantity,
                    ValueValidation = value => value >= 0,
                    ShowInTaskbar = false
                };

                if (dlg.ShowDialog() == true)
                {
                    // Only positive confirmed values are written; confirming 0 leaves the previous
                    // quantity, so a row is brought to zero with the subtract command.
                    if (dlg.Value > 0)
                        m.Quantity = dlg.Value;
                }
            }
        }

        // 查看作业历史
        private void StationTasks_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // History is shown for BusinessContent.Default.ProductionLine, not the panel's
            // ProductionUnit, filtered to RepairFlag and with unit selection hidden.
            var view = new StationTasksView
            {
                SelectedProductionUnit = BusinessContent.Default.ProductionLine,
                ProcessMethod = RepairFlag,
                ShowProductionUnits = false
            };

            AppStatus.Default.ShowPopup(view);
        }

        // 刷新过站条码
        private void RefreshWorkCard()
        {
            // Picks the first matching card on the unit in any status; a null unit yields a null
            // card, which empties the panel through OnPropertyChanged.
            this.WorkCard = this.ProductionUnit?.WorkCards.Where(wc => string.Equals(wc.ProcessMethod, RepairFlag, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        // 加载物料
        private async void LoadMaterials()
        {
            // A load or stock refresh still in flight drops its result once this call starts.
            var version = ++this.waitingVersion;

            // Rows are cleared at once, so a null card leaves an empty list.
            this.Materials.Clear();
            var workCard = this.WorkCard;
            if (workCard != null)
            {
                try
                {
                    this.IsWaiting = true;
                    this.Materials.Clear();
                    this.SelectedMaterial = null;

                    // The first row is the card's own material at quantity 0, followed by its
                    // bill-of-materials components.
                    var material = await MaterialHelper.GetAsync(workCard.MaterialId);
                    if (version != this.waitingVersion)
                        return;
                    this.Materials.Add(new LineSideMaterialQuantity
                    {
                        MaterialId = material.Id,
                        MaterialCode = material.Code,
                        MaterialName = material.Name,
                        MaterialSpec = material.Specification,
                        MaterialUnitId = material.UnitId,
                        MaterialUnitCode = material.UnitCode,
                        MaterialUnitName = material.UnitName,
                        Quantity = 0
                    });

                    var materials = await BomHelper.GetMaterialsAsync(workCard.MaterialId);
                    if (version != this.waitingVersion)
                        return;
                    if (materials != null)
                    {
                        // Components flagged IsSmallPiece are left out, so only the others can be
                        // counted here.
                        this.Materials.AddRange(materials.Where(mt => mt.IsSmallPiece == false).Select(mt => new LineSideMaterialQuantity
                        {
                            MaterialId = mt.MaterialId,
                            MaterialCode = mt.MaterialCode,
                            MaterialName = mt.MaterialName,
                            MaterialSpec = mt.MaterialSpec,
                            MaterialUnitId = mt.UnitId,
                            MaterialUnitCode = mt.UnitCode,
                            MaterialUnitName = mt.UnitName,
                            Quantity = 0
                        }));
                    }

                    // The stock refresh reads the same waitingVersion, so a newer load also
                    // cancels this stock write.
                    await this.RefreshLineSideQuantityAsync();
                }
                catch (Exception ex)
                {
                    // Rows added before a failure stay in the list; the error is shown as a
                    // dialog.
                    MessageDialog.Exception(ex);
                }
                finally
                {
                    if (version == this.waitingVersion)
                        this.IsWaiting = false;
                }
            }
            else
            {
                // A load for an earlier card may still run; it leaves IsWaiting to the newest call.
                this.IsWaiting = false;
            }
        }

        // 刷新线边库物料数量
        private async System.Threading.Tasks.Task RefreshLineSideQuantityAsync()
        {
            // With no unit or card, nothing is fetched and existing LineSideQuantity values stay
            // as they are.
            var productionUnit = this.ProductionUnit;
            if (productionUnit == null)
                return;

            var workCard = this.WorkCard;
            if (workCard == null)
                return;

            var version = this.waitingVersion;
            // Ids of all current rows are sent, including rows added through Add.
            var materialIds = this.Materials.Select(m => m.MaterialId).ToList();
            var summaries = await ProductionUnitMaterialHelper.GetMaterialSummaryAsync(productionUnit.Id, workCard.ProductionOrderId, materialIds, ProductionMaterialStatus.Loaded, false);
            // A material load started meanwhile has replaced the rows; their stock is its to fetch.
            if (version != this.waitingVersion)
                return;
            // A null result leaves every quantity unchanged.
            if (summaries != null)
            {
                foreach (var material in this.Materials)
                    material.LineSideQuantity = summaries.FirstOrDefault(mq => mq.MaterialId == material.MaterialId)?.Quantity ?? 0;
            }
        }

        // 当前的线边库物料
        public class LineSideMaterialQuantity : MaterialQuantity
        {
            // 线边库存数量
            private double _LineSideQuantity;
            /// <summary>
            /// Raises the inherited change notification only when the value differs, so repeated
            /// refreshes with the same stock do not update bindings.
            /// </summary>
            public double LineSideQuantity
            {
                get { return this._LineSideQuantity; }
                set
                {
                    if (this._LineSideQuantity != value)
                    {
                        this._LineSideQuantity = value;
                        OnPropertyChanged(nameof(LineSideQuantity));
                    }
                }
            }
        }

        // 条码扫描
        private bool OnBarcodeInput(string barcode)
        {
            // Scans arriving while the panel is not loaded are reported as not handled.
            if (!this.IsLoaded)
                return false;

            // The prefix is parsed out; only content matching ProductTrackingNumberCodeRegex is
            // treated as a product.
            string barcodeContent = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out _);
            if (!string.IsNullOrEmpty(barcodeContent))
            {
                if (BusinessContent.Default.ProductTrackingNumberCodeRegex.IsMatch(barcodeContent))
                {
                    // 产品追踪（运输）号
                    this.OnProductScanned(barcodeContent);
                    // True is returned before the lookup finishes; OnProductScanned runs on its
                    // own and reports its errors itself.
                    return true;
                }
            }

            return false;
        }

        // 追踪（运输）号扫描
        private async void OnProductScanned(string trackingNumber)
        {
            try
            {
                // The card is read before the await, so the order check uses the card that was
                // current when the scan arrived.
                var workCard = this.WorkCard;
                if (workCard != null)
                {
                    var product = await ProductHelper.GetProductAsync(trackingNumber);
                    if (product == null)
                    {
                        MessageDialog.Error("Invalid Product Tracking Number.", trackingNumber);
                        return;
                    }

                    // A product already in the list is ignored silently, before the order and
                    // status checks.
                    if (this.Products.Any(pt => pt.Id == product.Id))
                        return;

                    if (product.ProductionOrderId != workCard.ProductionOrderId)
                    {
                        MessageDialog.Error("The tracking number does not belong to the current production order.", trackingNumber);
                        return;
                    }

                    // Only products in Stocked status can join a repair batch.
                    if (product.Status != ProductStatus.Stocked)
                    {
                        MessageDialog.Error("This operation is not supported by the current status.", trackingNumber);
                        return;
                    }

                    if (!this.Products.Any(pt => pt.Id == product.Id))
                        this.Products.Add(product);
                }
            }
            catch (Exception ex)
            {
                MessageHost.Default.AddMessage(ex, MessageBehaviour.Toast);
            }
        }

        // 移除
        private void Remove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The Contains check limits removal to products actually in the list.
            if (e.Parameter is Product product && this.Products.Contains(product))
            {
                MessageDialog.ConfirmToDo("Are you sure to remove this item?", () => this.Products.Remove(product));
            }
        }

        // 工位物料
        private void StationMaterials_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        // 工位物料
        private void StationMaterials_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Station materials are shown for BusinessContent.Default.ProductionLine, not the
            // panel's unit.
            var view = new PublicMaterialClaimMaterialsView
            {
                ProductionUnit = BusinessContent.Default.ProductionLine
            };

            AppStatus.Default.ShowPopup(view);
        }

        // 刷新状态
        private void RefreshStatus_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled while the unit is busy; RefreshStatus_Executed sets IsBusy, so a second
            // refresh cannot start during one in progress.
            e.CanExecute = e.Parameter is ProductionUnit u && !u.IsBusy;
        }

        // 刷新状态
        private async void RefreshStatus_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ProductionUnit productionUnit)
            {
                // The three refreshes run in sequence; a failure skips the rest, and the finally
                // block always clears IsBusy so the command is enabled again.
                productionUnit.IsBusy = true;
                try
                {
                    await BusinessContent.Default.RefreshCurrentWorksAsync([productionUnit.Id]);
                    await WorkCardHelper.RefreshCompletionsAsync([.. productionUnit.WorkCards.Select(wc => wc.Id)]);
                    await BusinessContent.Default.RefreshWorkersAsync(productionUnit.Id);
                }
                catch (Exception ex)
                {
                    MessageDialog.Exception(this, ex);
                }
                finally
                {
                    productionUnit.IsBusy = false;
                }
            }
        }

        // 工位任务完工
        private void StationTaskFinish_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled from the parameter unit's current card, which must use the RepairFlag
            // method.
            e.CanExecute = e.Parameter is ProductionUnit u && u.CurrentWorkCard is { } wc
                        && string.Equals(wc.ProcessMethod, RepairFlag, StringComparison.OrdinalIgnoreCase);
        }

        // 工位任务完工
        private void StationTaskFinish_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var wc = this.WorkCard;
            if (wc != null)
            {
                if (!string.Equals(wc.ProcessMethod, RepairFlag, StringComparison.OrdinalIgnoreCase))
                {
                    MessageDialog.Error("Unsupported process method.");
                    return;
                }

                // The order view gets an order built from the card's fields, without fetching the
                // order itself.
                var view = new ProductionOrderCompletionsView
                {
                    ProductionOrder = new ProductionOrder
                    {
                        Id = wc.ProductionOrderId,
                        Number = wc.ProductionOrderNumber,
                        Status = wc.ProductionOrderStatus,
                        Type = wc.ProductionOrderType
                    }
                };

                AppStatus.Default.ShowPopup(view);
            }
        }

        // 添加
        private void Add_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Materials can be added only while the card is in production; the dialog lists loaded
            // line-side materials that are not small pieces.
            if (this.WorkCard?.Status == WorkCardStatus.InProduction)
            {
                var dlg = new SelectLineSideMaterialDialog
                {
                    ProductionUnit = this.ProductionUnit,
                    IsSmallPiece = false,
                    Status = ProductionMaterialStatus.Loaded,
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ShowInTaskbar = false
                };

                if (dlg.ShowDialog() == true)
                {
                    var material = dlg.SelectedMaterial;
                    // A material already in the list is not added a second time, matched by
                    // MaterialId.
                    if (material != null && !this.Materials.Any(mt => mt.MaterialId == material.MaterialId))
                    {
                        var item = new LineSideMaterialQuantity
                        {
                            MaterialId = material.MaterialId,
                            MaterialCode = material.MaterialCode,
                            MaterialName = material.MaterialName,
                            MaterialSpec = material.MaterialSpec,
                            MaterialUnitId = material.MaterialUnitId,
                            MaterialUnitCode = material.MaterialUnitCode,
                            MaterialUnitName = material.MaterialUnitName,
                            Quantity = 0
                        };

                        this.Materials.Add(item);
                        // The new row is selected so it is the one the list shows as current.
                        this.SelectedMaterial = item;
                    }
                }
            }
        }

        // 过站条码集合更改
        private void WorkCards_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the unit's cards re-picks the card; WorkCard only raises a change, and
            // reloads materials, when a different card is chosen.
            this.RefreshWorkCard();
        }

        // 刷新线边物料报表
        private void RefreshSummary_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.ProductionUnit != null && this.Materials.Any();
        }

        // 刷新线边物料报表
        private async void RefreshSummary_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.ProductionUnit != null && this.Materials.Any())
            {
                // Skipped while a load or refresh is running; the finally block clears IsWaiting
                // unconditionally.
                if (this.IsWaiting)
                    return;

                try
                {
                    this.IsWaiting = true;

                    await this.RefreshLineSideQuantityAsync();
                }
                catch (Exception ex)
                {
                    MessageDialog.Exception(ex);
                }
                finally
                {
                    this.IsWaiting = false;
                }
            }
        }


        // 活动作业集合更改
        private void ActiveWorkCards_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // When the panel has no card in production, each change of active cards re-picks the
            // default unit; if that is the same unit, no change is raised and nothing reloads.
            if (this.WorkCard == null || this.WorkCard.Status != WorkCardStatus.InProduction)
                this.ProductionUnit = this.FindDefaultProductionUnit();
        }
    }
}

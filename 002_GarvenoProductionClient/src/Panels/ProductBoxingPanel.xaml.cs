/*
 * Lets an operator box finished products on the current production line: pick a production order,
 * select some of its not-yet-boxed products, and pack them into boxes whose tags are printed. On
 * load, the panel fetches a page of unboxed orders, passing a date seven days back, and adds the
 * line's current orders to that page. Changing SelectedProductionOrder reloads the order's
 * material and unboxed products through OnPropertyChanged. Each change to a product's selection
 * recomputes SelectedProductCount and BoxCount from the material's standard package size. The
 * IsLoadingProductionOrders, IsLoadingProducts and IsPacking flags keep the async work from
 * overlapping.
 */
#pragma warning disable 1591

namespace Garveno.ProductionClient.Panels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Garveno.Client;
    using Garveno.Client.Models;
    using Garveno.ProductionClient;
    using Garveno.ProductionClient.Dialogs;
    using Garveno.ProductionClient.Models;
    using Garveno.ProductionClient.Remote;

    /// <summary>
    /// Interaction logic for ProductBoxingPanel.xaml
    /// </summary>
    public partial class ProductBoxingPanel : UserControl
    {
        #region <Dependency Properties>

        /// <summary>
        /// Identifies the SelectedProductionOrder dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedProductionOrderProperty = DependencyProperty.Register(nameof(SelectedProductionOrder), typeof(ProductionOrder), typeof(ProductBoxingPanel));

        /// <summary>
        /// Identifies the IsLoadingProductionOrders dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProductionOrdersProperty = DependencyProperty.Register(nameof(IsLoadingProductionOrders), typeof(bool), typeof(ProductBoxingPanel));

        /// <summary>
        /// Identifies the IsLoadingProducts dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProductsProperty = DependencyProperty.Register(nameof(IsLoadingProducts), typeof(bool), typeof(ProductBoxingPanel));

        /// <summary>
        /// Identifies the SelectedProductCount dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedProductCountProperty = DependencyProperty.Register(nameof(SelectedProductCount), typeof(int), typeof(ProductBoxingPanel));

        /// <summary>
        /// Identifies the Material dependency property.
        /// </summary>
        public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(nameof(Material), typeof(Material), typeof(ProductBoxingPanel));

        /// <summary>
        /// Identifies the BoxCount dependency property.
        /// </summary>
        public static readonly DependencyProperty BoxCountProperty = DependencyProperty.Register(nameof(BoxCount), typeof(int), typeof(ProductBoxingPanel));

        /// <summary>
        /// Identifies the IsPacking dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPackingProperty = DependencyProperty.Register(nameof(IsPacking), typeof(bool), typeof(ProductBoxingPanel));
        #endregion

        /// <summary>
        /// Version counter for product loads, bumped at the start of each LoadUnboxingProducts.
        /// After each await, a load compares its captured value with this field. For example, load
        /// 1 captures 1, the order changes, and load 2 captures 2. When load 1's material arrives,
        /// 1 != 2, so load 1 returns without touching Material, Products or IsLoadingProducts.
        /// </summary>
        private int loadingProductsVersion;

        /// <summary>
        /// Gets or sets the ProductionOrders.
        /// </summary>
        /// <value>
        /// The ProductionOrders.
        /// </value>
        public PageCollection<ProductionOrder> ProductionOrders { get; private set; } = new PageCollection<ProductionOrder>();
        /// <summary>
        /// Holds the selected order's unboxed products sorted by ProductionFinishTime. Each product
        /// added here gets Product_PropertyChanged attached so selection counts stay current.
        /// </summary>
        public ObservableCollection<Product> Products { get; private set; } = new ObservableCollection<Product>();
        public ProductBoxingPanel()
        {
            this.InitializeComponent();
            // WPF can raise Loaded again when the control is re-added to the visual tree, and each
            // time this refetches the first page of orders.
            this.Loaded += this.ProductBoxingPanel_Loaded;
        }
        /// <summary>
        /// Gets or sets the SelectedProductionOrder.
        /// </summary>
        /// <value>
        /// The SelectedProductionOrder.
        /// </value>
        public ProductionOrder SelectedProductionOrder
        {
            get { return (ProductionOrder)this.GetValue(SelectedProductionOrderProperty); }
            set { this.SetValue(SelectedProductionOrderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsLoadingProductionOrders.
        /// </summary>
        /// <value>
        /// The IsLoadingProductionOrders.
        /// </value>
        public bool IsLoadingProductionOrders
        {
            get { return (bool)this.GetValue(IsLoadingProductionOrdersProperty); }
            set { this.SetValue(IsLoadingProductionOrdersProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsLoadingProducts.
        /// </summary>
        /// <value>
        /// The IsLoadingProducts.
        /// </value>
        public bool IsLoadingProducts
        {
            get { return (bool)this.GetValue(IsLoadingProductsProperty); }
            set { this.SetValue(IsLoadingProductsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsPacking.
        /// </summary>
        /// <value>
        /// The IsPacking.
        /// </value>
        public bool IsPacking
        {
            get { return (bool)this.GetValue(IsPackingProperty); }
            set { this.SetValue(IsPackingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the SelectedProductCount.
        /// </summary>
        /// <value>
        /// The SelectedProductCount.
        /// </value>
        public int SelectedProductCount
        {
            get { return (int)this.GetValue(SelectedProductCountProperty); }
            set { this.SetValue(SelectedProductCountProperty, value); }
        }

        /// <summary>
        /// Gets or sets the BoxCount.
        /// </summary>
        /// <value>
        /// The BoxCount.
        /// </value>
        public int BoxCount
        {
            get { return (int)this.GetValue(BoxCountProperty); }
            set { this.SetValue(BoxCountProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Material.
        /// </summary>
        /// <value>
        /// The Material.
        /// </value>
        public Material Material
        {
            get { return (Material)this.GetValue(MaterialProperty); }
            set { this.SetValue(MaterialProperty, value); }
        }

        private void ProductBoxingPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Page index 0 is the first page. Selection and products follow from the order chosen
            // by RefreshProductionOrders.
            this.RefreshProductionOrders(0);
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:DependencyPropertyChangedEventArgs" /> that contains the event data.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only a change of the selected order reloads products. WPF raises no change when the
            // new value equals the current one, so in that case no reload happens.
            if (e.Property == SelectedProductionOrderProperty)
            {
                this.LoadUnboxingProducts();
            }
        }

        /// <summary>
        /// Executes the Refresh command.
        /// </summary>
        /// <param name="sender">The command sender.</param>
        /// <param name="e">The arguments.</param>
        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!this.IsLoadingProductionOrders)
            {
                // Reloads the page the user is on rather than jumping back to the first. It is
                // skipped while a fetch is already running.
                this.RefreshProductionOrders(this.ProductionOrders.PageIndex);
            }
        }

        /// <summary>
        /// Executes the SelectAll command.
        /// </summary>
        /// <param name="sender">The command sender.</param>
        /// <param name="e">The arguments.</param>
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var action = e.Parameter as string;
            // The "WithOutFirst" parameter selects every product except first pieces, which also
            // deselects first pieces. Any other or missing parameter selects all products. Counts
            // update through Product_PropertyChanged as each IsSelected changes.
            if (action is not null && action == "WithOutFirst")
            {
                foreach (var pt in this.Products)
                {
                    pt.IsSelected = pt.OrderOfOutput != ProductOrderOfOutput.FirstPiece;
                }
            }
            else
            {
                foreach (var pt in this.Products)
                {
                    pt.IsSelected = true;
                }

            }
        }

        /// <summary>
        /// Determines whether [can execute select all].
        /// </summary>
        /// <param name="sender">The command sender.</param>
        /// <param name="e">The arguments.</param>
        private void SelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Without a selected order, Products is empty, so the selection commands stay
            // disabled.
            e.CanExecute = this.SelectedProductionOrder is not null;
        }

        /// <summary>
        /// Executes the InverseSelection command.
        /// </summary>
        /// <param name="sender">The command sender.</param>
        /// <param name="e">The arguments.</param>
        private void InverseSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var pt in this.Products)
            {
                // Flips each product's selection, so selected and unselected swap and the count
                // becomes total minus the previous count.
                pt.IsSelected = !pt.IsSelected;
            }
        }

        /// <summary>
        /// Determines whether [can execute inverse selection] [the specified sender].
        /// </summary>
        /// <param name="sender">The command sender.</param>
        /// <param name="e">The arguments.</param>
        private void InverseSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedProductionOrder is not null;
        }

        /// <summary>
        /// async void, so every failure must be caught here and shown in a dialog. The flag check
        /// drops a refresh requested while another is still running, including page changes.
        /// </summary>
        private async void RefreshProductionOrders(int pageIndex)
        {
            if (this.IsLoadingProductionOrders)
            {
                return;
            }

            try
            {
                this.IsLoadingProductionOrders = true;
                // The Id is captured before the list is cleared, because the reload brings new
                // objects and the selection can only be matched again by Id.
                var selectedId = SelectedProductionOrder?.Id;
                this.ProductionOrders.Clear();

                var newOrders = await ProductionOrderHelper.GetUnboxedProductionOrdersAsync(BusinessContent.Default.ProductionLine.Id, DateTime.Today.AddDays(-7), 10, pageIndex);
                // Assign replaces the list and its paging, so it runs before the current orders
                // are added to the page.
                if (newOrders is not null)
                    this.ProductionOrders.Assign(newOrders);

                var productionOrders = await ProductionOrderHelper.GetCurrentProductionOrdersAsync(BusinessContent.Default.ProductionLine.Id);
                if (productionOrders is not null)
                {
                    // Current orders already on the fetched page are skipped by Id, so an order
                    // appears once even when both queries return it.
                    this.ProductionOrders.AddRange(productionOrders.Where(po => !this.ProductionOrders.Any(x => x.Id == po.Id)).ToList());
                }

                if (selectedId.HasValue)
                {
                    var selectedOrder = this.ProductionOrders.FirstOrDefault(po => po.Id == selectedId.Value);
                    if (selectedOrder is not null)
                    {
                        // Returning here keeps the previous order selected. Products reload only
                        // if this value differs from the one already set.
                        this.SelectedProductionOrder = selectedOrder;
                        return;
                    }
                }

                // Falls back to the first order when nothing was selected before or the previous
                // order is no longer listed. If the list is empty this sets null, which empties the
                // product list and material.
                this.SelectedProductionOrder = this.ProductionOrders.FirstOrDefault();

            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Resets the flag even after an error, otherwise every later refresh would be
                // ignored.
                this.IsLoadingProductionOrders = false;
            }

        }

        /// <summary>
        /// async void as well. It runs on each change of the selected order and after a successful
        /// pack, and reads SelectedProductionOrder at call time.
        /// </summary>
        private async void LoadUnboxingProducts()
        {
            // A change of order that arrives while a load is still running starts a new load, and
            // the earlier one drops its result.
            var version = ++this.loadingProductsVersion;

            try
            {
                this.IsLoadingProducts = true;

                var productionOrder = this.SelectedProductionOrder;
                if (productionOrder is not null)
                {
                    var material = await MaterialHelper.GetAsync(productionOrder.MaterialId);
                    // A newer load started while the material was being fetched, so this stale
                    // result is dropped.
                    if (version != this.loadingProductsVersion)
                    {
                        return;
                    }

                    // The material is set before the products, so the count recalculated below
                    // already uses the new package size.
                    this.Material = material;
                    var products = await ProductionOrderHelper.GetUnboxedProductsAsync(productionOrder.Id);
                    // A second staleness check, because the order can change again while the
                    // products are being fetched.
                    if (version != this.loadingProductsVersion)
                    {
                        return;
                    }

                    if (products is not null)
                    {
                        Products.Clear();
                        // Sorting by finish time puts the earliest finished products first, which
                        // is the order Select_Executed's batch takes from.
                        foreach (var pt in products.OrderBy(pt => pt.ProductionFinishTime))
                        {
                            pt.PropertyChanged += this.Product_PropertyChanged;
                            Products.Add(pt);
                        }
                        // Recomputes once after the whole list is filled. Adding products does not
                        // itself trigger the IsSelected handler.
                        this.RefreshSelectedProductCount();
                    }
                }
                else
                {
                    // With no order selected, the material is cleared and the list emptied, which
                    // brings the counts and BoxCount to 0.
                    this.Material = null;
                    this.Products.Clear();
                    this.RefreshSelectedProductCount();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Only the newest load clears the busy flag. A superseded load leaves it set for
                // the load still running.
                if (version == this.loadingProductsVersion)
                {
                    this.IsLoadingProducts = false;
                }
            }
        }

        /// <summary>
        /// Raised by any loaded product. Other property changes are ignored, so only selection
        /// affects the counts.
        /// </summary>
        private void Product_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Product.IsSelected))
            {
                this.RefreshSelectedProductCount();
            }
        }

        /// <summary>
        /// Counts selected products and derives the number of boxes needed. For example, 23
        /// selected with a package size of 10 gives ceil(2.3) = 3 boxes. A missing or non-positive
        /// package size gives 1 box when anything is selected, and no selection gives 0.
        /// </summary>
        private void RefreshSelectedProductCount()
        {
            this.SelectedProductCount = this.Products.Count(p => p.IsSelected);
            if (this.Material?.StandardPackageSize is double size && size > 0)
            {
                this.BoxCount = (int)Math.Ceiling(this.SelectedProductCount / size);
            }
            else if (this.SelectedProductCount > 0)
            {
                this.BoxCount = 1;
            }
            else
            {
                this.BoxCount = 0;
            }
        }

        private void BoxPacking_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Packing is allowed only when at least one box would result and no pack is already
            // running.
            e.CanExecute = this.BoxCount > 0 && !this.IsPacking;
        }

        private void BoxPacking_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.IsPacking)
            {
                return;
            }

            // The selection is copied before the confirmation, so changes made while the dialog is
            // open do not alter what gets packed.
            var selectedProducts = this.Products.Where(pt => pt.IsSelected).ToList();
            if (selectedProducts.Any())
            {
                // PackProducts is passed as the action for the confirmation dialog, with the count
                // shown in the question.
                MessageDialog.ConfirmToDo(Lang.Current.Format("Are you sure you want to pack the {0} selected products?", selectedProducts.Count), () => this.PackProducts(selectedProducts));
            }

        }

        private async void PackProducts(List<Product> products)
        {
            // Checked again because the confirmation can complete after another pack has already
            // started.
            if (this.IsPacking)
            {
                return;
            }

            try
            {
                this.IsPacking = true;
                // Duplicate Ids are removed before the ids are sent for packing.
                var ids = products.Select(pt => pt.Id).Distinct().ToList();
                var boxes = await ProductionOrderHelper.PackingProductAsync(BusinessContent.Default.ProductionLine.Id, ids, null, true);
                // A null or empty result shows nothing and leaves the list as it was.
                if (boxes is not null && boxes.Any())
                {
                    var boxIds = boxes.Select(bx => bx.Id).ToList();
                    var boxCodes = StringHelper.JoinArray(boxes.Select(bx => bx.Code));
                    // Prints a "BoxTag" with the joined box codes and the box Ids.
                    PrintHelper.Default.Print("BoxTag", boxCodes, boxIds);
                    // Reloading drops the packed products from the list and recomputes the counts.
                    this.LoadUnboxingProducts();
                    // Reloading drops the packed products and recomputes the counts. The toast
                    // lists the new box codes.
                    MessageHost.Default.AddMessage(MessageLevel.Information, "The new boxes have been created.", StringHelper.JoinArray(boxes.Select(bx => bx.Code)), MessageBehaviour.Toast);
                }
            }
            catch (Exception ex)
            {
                // Packing errors go to a toast, unlike the loading methods, which open an
                // exception dialog.
                MessageHost.Default.AddMessage(ex, MessageBehaviour.Toast);
            }
            finally
            {
                // Reset even on failure, so the BoxPacking command becomes available again.
                this.IsPacking = false;
            }

        }

        private void Select_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is string action)
            {
                var material = this.Material;
                // Only the "Batch" action is handled, compared without regard to case, and only
                // once a material is loaded.
                if (material is not null && String.Equals(action, "Batch", StringComparison.OrdinalIgnoreCase))
                {
                    // The last chosen batch size is remembered per material, keyed by the material
                    // Id as text in the "Packing_BatchSize" settings group.
                    var settings = Settings.Default.GetGroup("Packing_BatchSize");
                    var batchSize = settings.GetInt(material.Id.ToString());
                    var dlg = new SelectBatchToPackingDialog
                    {
                        Owner = Window.GetWindow(this),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        ShowInTaskbar = false,
                        BatchSize = batchSize ?? (int)Math.Ceiling(material.StandardPackageSize),
                    };

                    if (dlg.ShowDialog() == true)
                    {
                        // The confirmed size is stored so the next batch for this material starts
                        // with it.
                        settings.Set(material.Id.ToString(), dlg.BatchSize);
                        var query = this.Products as IEnumerable<Product>;
                        // Only an explicit false from the dialog excludes first-piece products
                        // from the batch.
                        if (dlg.WithFirstPiece is false)
                        {
                            query = query.Where(pt => pt.OrderOfOutput != ProductOrderOfOutput.FirstPiece);
                        }
                        // A batch size of 0 or less puts no limit on the count, so every remaining
                        // product is selected.
                        if (dlg.BatchSize > 0)
                        {
                            // Takes the first products in list order, which are the earliest
                            // finished because Products is sorted by finish time.
                            query = query.Take(dlg.BatchSize);
                        }
                        var ids = query.Select(pt => pt.Id).ToList();
                        foreach (var pt in this.Products)
                        {
                            // Every product is set by Id membership, so products outside the batch
                            // are deselected, and each change updates the counts.
                            pt.IsSelected = ids.Contains(pt.Id);
                        }
                    }
                }

            }
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a PaginationParameter is acted on. While a fetch is running,
            // RefreshProductionOrders ignores the page change.
            if (e.Parameter is PaginationParameter paginationParameter)
            {
                this.RefreshProductionOrders(paginationParameter.PageIndex);
            }
        }
    }
}

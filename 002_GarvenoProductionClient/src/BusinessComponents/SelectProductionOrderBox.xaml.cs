/*
 * Shows a paged list of production orders so that one can be picked, filtered by
 * ProductionOrderType and ProductionOrderStatuses. The first page loads on Loaded, and pagination
 * commands load the other pages. IsRefreshing drops page requests that arrive while a load is
 * running. DialogOK acts only when an order is selected: it closes the hosting popup and then
 * raises Closed, so subscribers read SelectedProductionOrder from the control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// SelectProductionOrderBox.xaml 的交互逻辑
    /// </summary>
    public partial class SelectProductionOrderBox : UserControl
    {
        /// <summary>
        /// Raised only from DialogOK, after the popup has been closed and only when an order is
        /// selected.
        /// </summary>
        public event EventHandler Closed;

        public static readonly DependencyProperty IsRefreshingProperty = DependencyProperty.Register(nameof(IsRefreshing), typeof(bool), typeof(SelectProductionOrderBox));
        public static readonly DependencyProperty SelectedProductionOrderProperty = DependencyProperty.Register(nameof(SelectedProductionOrder), typeof(ProductionOrder), typeof(SelectProductionOrderBox));
        /// <summary>
        /// This filter and the status filter below are read at every page load, so values set
        /// before Loaded apply to the first page.
        /// </summary>
        public static readonly DependencyProperty ProductionOrderTypeProperty = DependencyProperty.Register(nameof(ProductionOrderType), typeof(string), typeof(SelectProductionOrderBox));
        public static readonly DependencyProperty ProductionOrderStatusesProperty = DependencyProperty.Register(nameof(ProductionOrderStatuses), typeof(IEnumerable<ProductionOrderStatus>), typeof(SelectProductionOrderBox));


        public PageCollection<ProductionOrder> ProductionOrders { get; } = new PageCollection<ProductionOrder>(20);

        public SelectProductionOrderBox()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(SelectProductionOrderBox_Loaded);
        }

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { this.SetValue(IsRefreshingProperty, value); }
        }

        public ProductionOrder SelectedProductionOrder
        {
            get { return (ProductionOrder)GetValue(SelectedProductionOrderProperty); }
            set { this.SetValue(SelectedProductionOrderProperty, value); }
        }
        public string ProductionOrderType
        {
            get { return (string)GetValue(ProductionOrderTypeProperty); }
            set { this.SetValue(ProductionOrderTypeProperty, value); }
        }

        public IEnumerable<ProductionOrderStatus> ProductionOrderStatuses
        {
            get { return (IEnumerable<ProductionOrderStatus>)GetValue(ProductionOrderStatusesProperty); }
            set { this.SetValue(ProductionOrderStatusesProperty, value); }
        }

        private void SelectProductionOrderBox_Loaded(object sender, RoutedEventArgs e)
        {
            LoadProductionOrders(0);
        }

        /// <summary>
        /// A request made while IsRefreshing is true is dropped, not queued. A null result keeps
        /// the current page. Errors are shown in a dialog, and the flag is always reset in finally.
        /// </summary>
        private async void LoadProductionOrders(int pageIndex)
        {
            if (IsRefreshing)
            {
                return;
            }
            try
            {
                IsRefreshing = true;
                var models = await ProductionOrderHelper.GetPageAsync(ProductionOrderType, ProductionOrderStatuses, ProductionOrders.PageSize, pageIndex);
                if (models != null)
                {
                    ProductionOrders.Assign(models);
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var para = e.Parameter as PaginationParameter;
            if (para != null)
            {
                LoadProductionOrders(para.PageIndex);
            }
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Without a selection the command does nothing, so the popup stays open.
            if (SelectedProductionOrder != null)
            {
                AppStatus.Default.ClosePopup(this);
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// The line's stock-in forms (10 per page) with the items of the selected form.
    /// </summary>
    public partial class StockInListView : UserControl
    {
        public static readonly DependencyProperty IsRefreshingProperty =
            DependencyProperty.Register(nameof(IsRefreshing), typeof(bool), typeof(StockInListView));

        public static readonly DependencyProperty IsRefreshingItemsProperty =
            DependencyProperty.Register(nameof(IsRefreshingItems), typeof(bool), typeof(StockInListView));

        public static readonly DependencyProperty SelectedStockInProperty =
            DependencyProperty.Register(nameof(SelectedStockIn), typeof(StockIn), typeof(StockInListView));

        public PageCollection<StockIn> StockIns { get; } = new PageCollection<StockIn>(10);

        public PageCollection<StockInItem> Items { get; } = new PageCollection<StockInItem>(10);

        public StockInListView()
        {
            InitializeComponent();
        }

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public bool IsRefreshingItems
        {
            get { return (bool)GetValue(IsRefreshingItemsProperty); }
            set { SetValue(IsRefreshingItemsProperty, value); }
        }

        public StockIn SelectedStockIn
        {
            get { return (StockIn)GetValue(SelectedStockInProperty); }
            set { SetValue(SelectedStockInProperty, value); }
        }

        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            await RefreshAsync(0);
        }

        protected override async void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedStockInProperty)
            {
                await RefreshItemsAsync(0);
            }
        }

        private async void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            await RefreshAsync(this.StockIns.PageIndex);
        }

        private async void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is PaginationParameter pagination)
            {
                if (pagination.DataSource == this.StockIns)
                {
                    await RefreshAsync(pagination.PageIndex);
                }
                else if (pagination.DataSource == this.Items)
                {
                    await RefreshItemsAsync(pagination.PageIndex);
                }
            }
        }

        public async Task RefreshAsync(int pageIndex)
        {
            if (this.IsRefreshing) return;

            try
            {
                this.IsRefreshing = true;
                var selectedId = SelectedStockIn?.Id;
                var data = await StockInHelper.SearchAsync(this.StockIns.PageSize, pageIndex);
                if (data != null)
                {
                    this.StockIns.Assign(data);
                    SelectedStockIn = this.StockIns.FirstOrDefault(si => si.Id == selectedId) ?? this.StockIns.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                this.IsRefreshing = false;
            }
        }

        private async Task RefreshItemsAsync(int pageIndex)
        {
            if (this.IsRefreshingItems) return;

            try
            {
                this.IsRefreshingItems = true;
                this.Items.Clear();
                var stockIn = this.SelectedStockIn;
                if (stockIn != null)
                {
                    var data = await StockInHelper.GetItemsPageAsync(stockIn.Id, this.Items.PageSize, pageIndex);
                    if (data != null)
                    {
                        this.Items.Assign(data);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                this.IsRefreshingItems = false;
            }
        }
    }
}

/*
 * Shows the material boxes of the current production line that are not yet registered, one page of
 * 20 at a time. The first page is fetched when the control is initialized, and the page-navigation
 * and refresh commands go through RefreshAsync too. IsRefreshing drops any request that arrives
 * while another is still running.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// 未登记的料盒展示
    /// </summary>
    public partial class UnregisteredMaterialsView : UserControl
    {
        public UnregisteredMaterialsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 是否正在刷新
        /// </summary>
        public static readonly DependencyProperty IsRefreshingProperty = DependencyProperty.Register(
            "IsRefreshing",
            typeof(bool),
            typeof(UnregisteredMaterialsView));

        public bool IsRefreshing
        {
            get { return (bool)this.GetValue(IsRefreshingProperty); }
            set { this.SetValue(IsRefreshingProperty, value); }
        }

        /// <summary>
        /// Its page size of 20 is passed to the server on every request, so changing it here
        /// changes how many rows each call fetches.
        /// </summary>
        public PageCollection<MaterialBox> MaterialBoxes { get; } = new PageCollection<MaterialBox>(20);

        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            await this.RefreshAsync(0);
        }

        public async Task RefreshAsync(int pageIndex)
        {
            // An overlapping request is dropped, not queued; for example, a second tap on a page
            // button during a load has no effect.
            if (this.IsRefreshing)
            {
                return;
            }

            try
            {
                this.IsRefreshing = true;
                // If no production line is set, reading its Id throws inside the try, and the
                // error is shown in a dialog.
                var page = await ProductionUnitMaterialHelper.GetUnregisteredMaterialBoxesAsync(
                    BusinessContent.Default.ProductionLine.Id,
                    this.MaterialBoxes.PageSize,
                    pageIndex);
                if (page != null)
                {
                    // A null page leaves the currently shown boxes and page index unchanged.
                    this.MaterialBoxes.Assign(page);
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex, null);
            }
            finally
            {
                this.IsRefreshing = false;
            }
        }

        private async void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is PaginationParameter pagination)
            {
                await this.RefreshAsync(pagination.PageIndex);
            }
        }

        private async void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reloads the page currently shown instead of returning to the first page.
            await this.RefreshAsync(this.MaterialBoxes.PageIndex);
        }
    }
}

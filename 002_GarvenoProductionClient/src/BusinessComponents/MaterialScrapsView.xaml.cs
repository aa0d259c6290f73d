/*
 * Code-behind for a paged list of material scrap records on the current production line, with a
 * second paged list holding the selected record's items. RefreshAsync loads a page of records,
 * then reselects the previously selected record by Id or falls back to the first one. Each change
 * of SelectedMaterialScrap reaches OnPropertyChanged, which reloads the items from page 0. Routed
 * commands refresh the list, page either list and reprint a tag for the selected record.
 * IsRefreshing and IsRefreshingItems expose loading state for binding, and a version counter lets
 * only the newest items load write to the list.
 */
using System;
using System.Linq;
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
    /// MaterialScrapsView.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialScrapsView : UserControl
    {
        public static readonly DependencyProperty IsRefreshingProperty =
            DependencyProperty.Register(nameof(IsRefreshing), typeof(bool), typeof(MaterialScrapsView));

        public static readonly DependencyProperty IsRefreshingItemsProperty =
            DependencyProperty.Register(nameof(IsRefreshingItems), typeof(bool), typeof(MaterialScrapsView));

        public static readonly DependencyProperty SelectedMaterialScrapProperty =
           DependencyProperty.Register(nameof(SelectedMaterialScrap), typeof(MaterialScrap), typeof(MaterialScrapsView));


        /// <summary>
        /// Both lists page by 10 rows, and this collection's PageSize is also the page size sent
        /// with the items request.
        /// </summary>
        public PageCollection<MaterialScrap> MaterialScraps { get; } = new PageCollection<MaterialScrap>(10);

        public PageCollection<MaterialScrapItem> Items { get; } = new PageCollection<MaterialScrapItem>(10);

        /// <summary>
        /// Each items load increments this; a load whose number is no longer the latest discards
        /// its results.
        /// </summary>
        private int refreshItemsVersion;

        public MaterialScrapsView()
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

        public MaterialScrap SelectedMaterialScrap
        {
            get { return (MaterialScrap)GetValue(SelectedMaterialScrapProperty); }
            set { SetValue(SelectedMaterialScrapProperty, value); }
        }

        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Loads the first page once the control is initialized; RefreshAsync reports its own
            // errors, so nothing escapes this async void override.
            await RefreshAsync(0);
        }

        private async void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reloads the page currently shown instead of returning to the first page.
            await RefreshAsync(this.MaterialScraps.PageIndex);
        }

        private async void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter identifies the list to page by reference; parameters of another type,
            // or for another source, are ignored.
            var pagination = e.Parameter as PaginationParameter;
            if (pagination != null)
            {
                if (pagination.DataSource == this.MaterialScraps)
                {
                    await RefreshAsync(pagination.PageIndex);
                }
                else if (pagination.DataSource == this.Items)
                {
                    await RefreshItemsAsync(pagination.PageIndex);
                }
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Any new selection, including null after an empty page loads, restarts the items at
            // page 0.
            if (e.Property == SelectedMaterialScrapProperty)
            {
                RefreshItems(0);
            }
        }

        public async Task RefreshAsync(int pageIndex)
        {
            // A refresh requested while another is running returns at once, so a Refresh command
            // issued during the initial load does nothing.
            if (this.IsRefreshing) return;

            try
            {
                this.IsRefreshing = true;

                // The Id is read before the list is cleared so the same record can be found again
                // in the reloaded page.
                var selectedId = SelectedMaterialScrap?.Id;
                this.MaterialScraps.Clear();
                var data = await MaterialScrapHelper.SearchAsync(BusinessContent.Default.ProductionLine.Id, this.MaterialScraps.PageSize, pageIndex);
                // If the call yields null, the list stays empty and the previous selection is left
                // as it was.
                if (data != null)
                {
                    MaterialScraps.Assign(data);
                    if (selectedId.HasValue)
                    {
                        // Example: if record 42 was selected and is still on the new page, that
                        // instance becomes the selection; otherwise the first record is selected,
                        // or null for an empty page.
                        var selectedScrap = this.MaterialScraps.FirstOrDefault(ms => ms.Id == selectedId.Value);
                        if (selectedScrap != null)
                        {
                            SelectedMaterialScrap = selectedScrap;
                            return;
                        }
                    }
                    SelectedMaterialScrap = this.MaterialScraps.FirstOrDefault();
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

        /// <summary>
        /// Fire-and-forget wrapper that lets the synchronous OnPropertyChanged start an items load.
        /// </summary>
        private async void RefreshItems(int pageIndex)
        {
            await RefreshItemsAsync(pageIndex);
        }

        /// <summary>
        /// A selection change that arrives while items are loading supersedes that load, so the
        /// items shown always belong to the selected record.
        /// </summary>
        private async Task RefreshItemsAsync(int pageIndex)
        {
            // Example: a load for record A takes number 1, then selecting B starts number 2; when
            // A's request returns, 1 differs from 2, so A's data is dropped and the busy flag is
            // left for B's load to clear.
            var version = ++this.refreshItemsVersion;

            try
            {
                this.IsRefreshingItems = true;

                // The list is cleared before the selection check, so with no selection it simply
                // ends up empty.
                this.Items.Clear();
                var materialScrap = this.SelectedMaterialScrap;
                if (materialScrap != null)
                {
                    var data = await MaterialScrapHelper.GetItemsAsync(materialScrap.Id, this.MaterialScraps.PageSize, pageIndex);
                    if (version != this.refreshItemsVersion) return;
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
                if (version == this.refreshItemsVersion) this.IsRefreshingItems = false;
            }
        }

        private void PrintAgain_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var materialScrap = this.SelectedMaterialScrap;
            if (materialScrap != null)
            {
                // The record is captured when the command runs, so confirming prints that record
                // even if the selection changes while the dialog is open.
                MessageDialog.ConfirmToDo("Are you sure to print this material scrap?", () =>
                {
                    this.Print(materialScrap);
                });
            }
        }

        private void PrintAgain_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.SelectedMaterialScrap != null);
        }

        private void Print(MaterialScrap materialScrap)
        {
            try
            {
                // Sends a fixed tag key with the record's Number and Id; a failure is shown to the
                // user and not rethrown.
                PrintHelper.Default.Print("MaterialScrapTag", materialScrap.Number, materialScrap.Id);
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(ex);
            }
        }
    }
}

/*
 * Code-behind for a paged list of material supplement records on the current production line, with
 * a second paged list holding the selected record's items. RefreshAsync fetches a page of records,
 * then keeps the earlier selection when its Id is still present, or otherwise selects the first
 * record. Setting SelectedMaterialSupplement triggers OnPropertyChanged, which reloads the items
 * starting at page 0. Routed commands handle refreshing, paging either list and reprinting a tag
 * for the selected record. The two busy properties feed bindings, and a version counter ensures
 * that only the latest items load updates the list.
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
    /// MaterialSupplementsView.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialSupplementsView : UserControl
    {
        public static readonly DependencyProperty IsRefreshingProperty =
            DependencyProperty.Register(nameof(IsRefreshing), typeof(bool), typeof(MaterialSupplementsView));

        public static readonly DependencyProperty IsRefreshingItemsProperty =
            DependencyProperty.Register(nameof(IsRefreshingItems), typeof(bool), typeof(MaterialSupplementsView));

        public static readonly DependencyProperty SelectedMaterialSupplementProperty =
           DependencyProperty.Register(nameof(SelectedMaterialSupplement), typeof(MaterialSupplement), typeof(MaterialSupplementsView));


        /// <summary>
        /// Pages hold 10 rows, and this collection's PageSize is also used as the page size of the
        /// items request.
        /// </summary>
        public PageCollection<MaterialSupplement> MaterialSupplements { get; } = new PageCollection<MaterialSupplement>(10);

        public PageCollection<MaterialSupplementItem> Items { get; } = new PageCollection<MaterialSupplementItem>(10);

        /// <summary>
        /// Bumped by every items load; when a load finishes and this has moved on, that load's
        /// results are thrown away.
        /// </summary>
        private int refreshItemsVersion;

        public MaterialSupplementsView()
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

        public MaterialSupplement SelectedMaterialSupplement
        {
            get { return (MaterialSupplement)GetValue(SelectedMaterialSupplementProperty); }
            set { SetValue(SelectedMaterialSupplementProperty, value); }
        }

        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Shows page 0 after initialization; exceptions are handled inside RefreshAsync, so
            // none escape this async void override.
            await RefreshAsync(0);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedMaterialSupplementProperty)
            {
                // Runs without awaiting, because this override is synchronous; a null selection
                // still clears the items.
                RefreshItems(0);
            }
        }

        private async void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Refreshes the current page rather than jumping back to page 0.
            await RefreshAsync(this.MaterialSupplements.PageIndex);
        }

        private async void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The list to page is matched by reference against the parameter's DataSource; any
            // other parameter is ignored.
            var pagination = e.Parameter as PaginationParameter;
            if (pagination != null)
            {
                if (pagination.DataSource == this.MaterialSupplements)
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
            // Guards against overlapping refreshes: a second call while IsRefreshing is true
            // returns without loading anything.
            if (this.IsRefreshing) return;

            try
            {
                this.IsRefreshing = true;

                // Read before the list is cleared, so the same record can be reselected after the
                // reload.
                var selectedId = SelectedMaterialSupplement?.Id;
                this.MaterialSupplements.Clear();
                var data = await MaterialSupplementHelper.SearchAsync(BusinessContent.Default.ProductionLine.Id, this.MaterialSupplements.PageSize, pageIndex);
                // When the call returns null, the list stays empty and the selection is not
                // touched.
                if (data != null)
                {
                    MaterialSupplements.Assign(data);
                    if (selectedId.HasValue)
                    {
                        // Example: if supplement 7 was selected and appears on the new page, its
                        // new instance is selected; if not, the first row is selected, or null
                        // when the page is empty.
                        var selectedSupplement = this.MaterialSupplements.FirstOrDefault(ms => ms.Id == selectedId.Value);
                        if (selectedSupplement != null)
                        {
                            SelectedMaterialSupplement = selectedSupplement;
                            return;
                        }
                    }
                    SelectedMaterialSupplement = this.MaterialSupplements.FirstOrDefault();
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
        /// Lets OnPropertyChanged start an items load without awaiting it.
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
            // Example: selecting record A starts load 1, and selecting B before A returns starts
            // load 2; A's response then fails the version check, and only load 2 fills Items and
            // clears IsRefreshingItems.
            var version = ++this.refreshItemsVersion;

            try
            {
                this.IsRefreshingItems = true;

                // Cleared before the selection is read, so no selection leaves the items list
                // empty.
                this.Items.Clear();
                var materialSupplement = this.SelectedMaterialSupplement;
                if (materialSupplement != null)
                {
                    var data = await MaterialSupplementHelper.GetItemsAsync(materialSupplement.Id, this.MaterialSupplements.PageSize, pageIndex);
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

        private void PrintAgain_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enables reprinting only while a record is selected.
            e.CanExecute = (this.SelectedMaterialSupplement != null);
        }

        private void PrintAgain_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The selection is captured before the confirmation dialog, so the confirmed print
            // targets the record that was selected when the command ran.
            var materialSupplement = this.SelectedMaterialSupplement;
            if (materialSupplement != null)
            {
                MessageDialog.ConfirmToDo("Are you sure to print this material supplement?", () =>
                {
                    this.Print(materialSupplement);
                });
            }
        }

        private void Print(MaterialSupplement materialSupplement)
        {
            try
            {
                // Prints using a fixed tag key plus the record's Number and Id; errors are shown
                // in a dialog and swallowed.
                PrintHelper.Default.Print("MaterialSupplementTag", materialSupplement.Number, materialSupplement.Id);
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(ex);
            }
        }
    }
}

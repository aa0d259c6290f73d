/*
 * Lists the material returns of the current production line in pages of 10, together with the
 * boxes of the selected return, and reprints either the return document or box tags. OnInitialized
 * loads page 0. After each load, the selection is kept by Id or reset to the first item. Each
 * selection change reloads the boxes from page 0, and a version counter lets a newer box request
 * take over from an older one. Both lists are cleared before their requests, so a null page or an
 * error leaves them empty. The PrintAgain command is enabled only while a return is selected.
 */
using Garveno.Client;
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// Interaction logic for MaterialReturnsView.xaml
    /// </summary>
    public partial class MaterialReturnsView : UserControl
    {
        public static readonly DependencyProperty IsRefreshingProperty = DependencyProperty.Register("IsRefreshing", typeof(bool), typeof(MaterialReturnsView));
        public static readonly DependencyProperty IsRefreshingBoxesProperty = DependencyProperty.Register("IsRefreshingBoxes", typeof(bool), typeof(MaterialReturnsView));
        public static readonly DependencyProperty SelectedMaterialReturnProperty = DependencyProperty.Register("SelectedMaterialReturn", typeof(MaterialReturn), typeof(MaterialReturnsView));

        public PageCollection<MaterialReturn> MaterialReturns { get; } = new PageCollection<MaterialReturn>(10);

        public PageCollection<MaterialReturnBox> Boxes { get; } = new PageCollection<MaterialReturnBox>(10);

        /// <summary>
        /// Incremented at the start of each box load so that results from superseded loads can be
        /// recognized and dropped.
        /// </summary>
        private int refreshBoxesVersion;

        public MaterialReturnsView()
        {
            this.InitializeComponent();
        }

        public bool IsRefreshing
        {
            get => (bool)this.GetValue(MaterialReturnsView.IsRefreshingProperty);
            set => this.SetValue(MaterialReturnsView.IsRefreshingProperty, value);
        }

        public bool IsRefreshingBoxes
        {
            get => (bool)this.GetValue(MaterialReturnsView.IsRefreshingBoxesProperty);
            set => this.SetValue(MaterialReturnsView.IsRefreshingBoxesProperty, value);
        }

        public MaterialReturn SelectedMaterialReturn
        {
            get => (MaterialReturn)this.GetValue(MaterialReturnsView.SelectedMaterialReturnProperty);
            set => this.SetValue(MaterialReturnsView.SelectedMaterialReturnProperty, value);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == MaterialReturnsView.SelectedMaterialReturnProperty)
            {
                // Each change of the selected return reloads its boxes from page 0.
                this.RefreshItems(0);
            }
        }

        /// <summary>
        /// Awaiting here is safe to leave unguarded because RefreshAsync catches its own
        /// exceptions.
        /// </summary>
        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            await this.RefreshAsync(0);
        }

        private async void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            await this.RefreshAsync(this.MaterialReturns.PageIndex);
        }

        public async Task RefreshAsync(int pageIndex)
        {
            // A second call during a load returns at once without fetching.
            if (this.IsRefreshing)
            {
                return;
            }

            try
            {
                IsRefreshing = true;

                // The Id is taken before the list is cleared and refilled, so the same return can
                // be selected again afterwards.
                var selectedId = this.SelectedMaterialReturn?.Id;
                // Clearing first means the list stays empty while the request runs, and also
                // afterwards if it fails or returns null.
                this.MaterialReturns.Clear();
                var page = await MaterialReturnHelper.SearchAsync(BusinessContent.Default.ProductionLine.Id, this.MaterialReturns.PageSize, pageIndex);
                if (page != null)
                {
                    this.MaterialReturns.Assign(page);
                    if (selectedId != null)
                    {
                        // Example: if Id 7 was selected and is still on the reloaded page, it
                        // stays selected. Otherwise the first item, or null on an empty page,
                        // becomes the selection.
                        var selectedItem = this.MaterialReturns.FirstOrDefault(mr => mr.Id == selectedId.Value);
                        if (selectedItem != null)
                        {
                            this.SelectedMaterialReturn = selectedItem;
                            return;
                        }
                    }

                    this.SelectedMaterialReturn = this.MaterialReturns.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private async void RefreshItems(int pageIndex)
        {
            await RefreshItemsAsync(pageIndex);
        }

        private async Task RefreshItemsAsync(int pageIndex)
        {
            // A newer request, e.g. from a new selection, supersedes one still loading.
            var version = ++this.refreshBoxesVersion;
            try
            {
                // IsRefreshingBoxes is a flag separate from IsRefreshing, so box loads do not
                // block the returns list.
                IsRefreshingBoxes = true;

                // Cleared before the selection check, so a null selection leaves an empty box
                // list.
                this.Boxes.Clear();
                var mr = this.SelectedMaterialReturn;
                if (mr != null)
                {
                    var page = await MaterialReturnHelper.GetBoxesPageAsync(mr.Id, this.MaterialReturns.PageSize, pageIndex);
                    // A newer box load started during the await, so this page is discarded.
                    if (version != this.refreshBoxesVersion) return;
                    if (page != null)
                    {
                        this.Boxes.Assign(page);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Only the newest request clears the busy flag, so an older load finishing early
                // does not hide the indicator.
                if (version == this.refreshBoxesVersion) IsRefreshingBoxes = false;
            }
        }

        private async void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is PaginationParameter parameter)
            {
                // Reference comparison on the pager's DataSource chooses which list moves to the
                // requested page.
                if (parameter.DataSource == this.MaterialReturns)
                {
                    await this.RefreshAsync(parameter.PageIndex);
                }
                else if (parameter.DataSource == this.Boxes)
                {
                    await this.RefreshItemsAsync(parameter.PageIndex);
                }
            }
        }

        private void PrintAgain_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requery depends on SelectedMaterialReturn, so the print command is disabled while
            // nothing is selected.
            e.CanExecute = (this.SelectedMaterialReturn != null);
        }

        private void PrintAgain_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.SelectedMaterialReturn is MaterialReturn mr)
            {
                // A "Boxes" parameter, in any letter case, prints box tags with no confirmation.
                // Any other parameter, or none, asks for confirmation first and then prints the
                // return itself.
                if (e.Parameter is string parameter && string.Equals(parameter, "Boxes", StringComparison.OrdinalIgnoreCase))
                {
                    this.PrintBoxes(mr);
                    return;
                }

                // The lambda captures mr, so the print uses the return that was selected at click
                // time even if the selection changes while the dialog is open.
                MessageDialog.ConfirmToDo("Are you sure to print this material return?", () => this.PrintMaterialReturn(mr));
            }
        }

        private async void PrintBoxes(MaterialReturn materialReturn)
        {
            try
            {
                // Fetches every box of the return, not only the page currently shown.
                var boxes = await MaterialReturnHelper.GetAllBoxesAsync(materialReturn.Id);
                if (boxes != null)
                {
                    // Each return box is mapped to a MaterialBox with BookQuantity as its
                    // Quantity. All boxes start selected, and multi-select is allowed.
                    var sbd = new SelectBoxesDialog
                    {
                        Owner = Window.GetWindow(this),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        ShowInTaskbar = false,
                        AllowMultiSelect = true,
                        MaterialBoxes = boxes.Select(rb => new MaterialBox
                        {
                            Id = rb.MaterialBoxId,
                            Code = rb.MaterialBoxCode,
                            MaterialCode = rb.MaterialCode,
                            MaterialName = rb.MaterialName,
                            MaterialSpecification = rb.Specification,
                            Quantity = rb.BookQuantity,
                            IsSelected = true
                        }).ToList()
                    };

                    // ShowDialog returns a nullable bool, so printing happens only on an explicit
                    // true with at least one box still selected.
                    if (sbd.ShowDialog() == true && sbd.SelectedBoxes.Any())
                    {
                        var ids = sbd.SelectedBoxes.Select(bx => bx.Id).ToList();
                        // The ids list keeps every selected box, while duplicate codes are removed
                        // before the codes are joined into one barcode string.
                        var barcode = sbd.SelectedBoxes.Select(bx => bx.Code).Distinct().JoinArray();

                        PrintHelper.Default.Print("BoxTag", barcode, ids);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
        }

        private void PrintMaterialReturn(MaterialReturn materialReturn)
        {
            try
            {
                // Sends the template key, the return number and its Id to the print helper; any
                // exception is shown as a dialog.
                PrintHelper.Default.Print("ProductionMaterialReturn", materialReturn.Number, materialReturn.Id);
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(ex);
            }
        }
    }
}

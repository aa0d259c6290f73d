/*
 * Lets an operator pick material boxes held at the production line or one of its stations and
 * return them in one material return. Boxes are loaded from the server one page at a time for the
 * selected unit and search words. Ticking a row, whether by click, the bulk commands or a barcode
 * scan, raises MaterialBox_PropertyChanged, which keeps SelectedBoxes in step by Id so picks
 * survive paging and searching. Scanned boxes that are not on the current page are fetched and
 * checked before they are added. Submitting creates the return from the distinct selected Ids,
 * drops those boxes from the page, clears the selection, then prints the return and, optionally,
 * box tags.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Garveno.ProductionClient.BusinessComponents
{
    public partial class ReturnMaterialsBox
    {
        /// <summary>
        /// Shared with WaitingBox through AddOwner; LoadMaterials uses it as a busy flag, so a load
        /// requested while another is pending is dropped, not queued.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(ReturnMaterialsBox));

        public static readonly DependencyProperty SelectedProductionUnitProperty = DependencyProperty.Register(
            "SelectedProductionUnit", typeof(ProductionUnit), typeof(ReturnMaterialsBox));

        public static readonly DependencyProperty IsSubmittingProperty = DependencyProperty.Register(
            "IsSubmitting", typeof(bool), typeof(ReturnMaterialsBox));

        /// <summary>
        /// Defaults to true, so box tags print after each successful submit unless this is switched
        /// off.
        /// </summary>
        public static readonly DependencyProperty AutoPrintBoxTagsProperty = DependencyProperty.Register(
           "AutoPrintBoxTags", typeof(bool), typeof(ReturnMaterialsBox), new PropertyMetadata(true));

        public static readonly DependencyProperty SearchWordsProperty = DependencyProperty.Register(
            "SearchWords", typeof(string), typeof(ReturnMaterialsBox));

        /// <summary>
        /// The page size of 48 is also sent to the server as the number of rows to fetch per page.
        /// </summary>
        public PageCollection<MaterialBox> MaterialBoxes { get; } = new PageCollection<MaterialBox>(48);

        /// <summary>
        /// Holds the selection across pages and scans, one entry per Id, so it can hold instances
        /// that are not on the current page.
        /// </summary>
        public ObservableCollection<MaterialBox> SelectedBoxes { get; private set; } = new ObservableCollection<MaterialBox>();

        public ReturnMaterialsBox()
        {
            this.InitializeComponent();

            // The line itself comes first and becomes the default choice; LoadMaterials recognises
            // it by reference and then sends no unit Id, so the whole line is queried.
            this.ProductionUnits = new List<ProductionUnit>() { BusinessContent.Default.ProductionLine };
            this.ProductionUnits.AddRange(BusinessContent.Default.ProductionStations);
            this.SelectedProductionUnit = this.ProductionUnits.FirstOrDefault();

            this.Loaded += this.ReturnMaterialsBox_Loaded;
            this.Unloaded += this.ReturnMaterialsBox_Unloaded;
        }

        public ProductionUnit SelectedProductionUnit
        {
            get { return (ProductionUnit)this.GetValue(SelectedProductionUnitProperty); }
            set { this.SetValue(SelectedProductionUnitProperty, value); }
        }

        public List<ProductionUnit> ProductionUnits { get; }

        public bool IsWaiting
        {
            get { return (bool)this.GetValue(IsWaitingProperty); }
            set { this.SetValue(IsWaitingProperty, value); }
        }

        public bool IsSubmitting
        {
            get { return (bool)this.GetValue(IsSubmittingProperty); }
            set { this.SetValue(IsSubmittingProperty, value); }
        }

        public bool AutoPrintBoxTags
        {
            get { return (bool)this.GetValue(AutoPrintBoxTagsProperty); }
            set { this.SetValue(AutoPrintBoxTagsProperty, value); }
        }

        public string SearchWords
        {
            get { return (string)this.GetValue(SearchWordsProperty); }
            set { this.SetValue(SearchWordsProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Changes made before the control is loaded, including the one in the constructor, are
            // skipped because the Loaded handler loads page 0 anyway.
            if (e.Property == SelectedProductionUnitProperty)
            {
                if (!this.IsLoaded)
                {
                    return;
                }

                this.LoadMaterials(0);
            }
        }

        private void ReturnMaterialsBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoadMaterials(0);
            // Scans reach this control only between Loaded and Unloaded.
            BarcodeHelper.RegisterBarcodeMonitor(this.OnBarcodeInput);
        }

        private void ReturnMaterialsBox_Unloaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.UnregisterBarcodeMonitor(this.OnBarcodeInput);
        }

        /// <summary>
        /// Runs as async void, so any exception is caught here and shown in a dialog rather than
        /// left to the caller.
        /// </summary>
        private async void LoadMaterials(int pageIndex)
        {
            if (this.IsWaiting)
            {
                return;
            }

            try
            {
                this.IsWaiting = true;
                var productionLineId = BusinessContent.Default.ProductionLine.Id;
                var prodUnit = this.SelectedProductionUnit;
                // Returning inside the try still runs the finally block, which clears IsWaiting.
                if (prodUnit == null)
                {
                    return;
                }

                // A null unit Id means the whole line; a station passes its own Id.
                var prodUnitId = prodUnit == BusinessContent.Default.ProductionLine ? (int?)null : prodUnit.Id;
                var data = await ProductionUnitMaterialHelper.GetMaterialBoxesCanBeReturned(productionLineId, prodUnitId,
                    this.SearchWords, MaterialBoxes.PageSize, pageIndex);
                if (data == null)
                {
                    return;
                }

                // Ids are read before Assign replaces the rows, and each new row is ticked when
                // its Id is already selected. The flag is set before the handler is attached, so
                // restoring ticks adds no duplicate entries; SelectedBoxes keeps the older
                // instance.
                var selectedIds = this.SelectedBoxes.Select(sb => sb.Id).ToList();
                this.MaterialBoxes.Assign(data);
                foreach (var row in data.Rows)
                {
                    row.IsSelected = selectedIds.Contains(row.Id);
                    row.PropertyChanged += this.MaterialBox_PropertyChanged;
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex, null);
            }
            finally
            {
                this.IsWaiting = false;
            }
        }

        /// <summary>
        /// Matching is by Id, not reference, because one box can exist as several instances after a
        /// reload or a scan. A tick adds the box only when no entry has its Id, and an untick
        /// removes whichever entry has that Id.
        /// </summary>
        private void MaterialBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                if (sender is MaterialBox mb)
                {
                    if (mb.IsSelected)
                    {
                        if (!this.SelectedBoxes.Any(sb => sb.Id == mb.Id))
                        {
                            this.SelectedBoxes.Add(mb);
                        }
                    }
                    else
                    {
                        var selectedBox = this.SelectedBoxes.FirstOrDefault(sb => sb.Id == mb.Id);
                        if (selectedBox != null)
                        {
                            this.SelectedBoxes.Remove(selectedBox);
                        }
                    }
                }
            }
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is PaginationParameter pg)
            {
                this.LoadMaterials(pg.PageIndex);
            }
        }

        private void Remove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is MaterialBox box && this.SelectedBoxes.Contains(box))
            {
                MessageDialog.ConfirmToDo("Are you sure to remove this box?", () =>
                {
                    // Unticking raises MaterialBox_PropertyChanged, which drops the entry from
                    // SelectedBoxes.
                    box.IsSelected = false;
                    // The page may show this box as a newer, also ticked instance.
                    foreach (var row in this.MaterialBoxes.Where(mb => mb.Id == box.Id)) row.IsSelected = false;
                });
            }
        }

        private bool OnBarcodeInput(string barcode)
        {
            // The parsed prefix is discarded, and only codes matching the box tag pattern are
            // handled. The scan may arrive off the UI thread, so CheckAccess chooses between a
            // direct call and Dispatcher.Invoke.
            var boxCode = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out _);
            if (boxCode != null && BusinessContent.Default.BoxTagCodeRegex.IsMatch(boxCode))
            {
                if (this.CheckAccess())
                {
                    this.TrySelectBox(boxCode);
                }
                else
                {
                    this.Dispatcher.Invoke(() => this.TrySelectBox(boxCode), DispatcherPriority.Background);
                }

                return true;
            }

            return false;
        }

        private async void TrySelectBox(string boxCode)
        {
            if (string.IsNullOrEmpty(boxCode))
            {
                return;
            }

            // A case-insensitive match on the current page is ticked in place, which reaches
            // SelectedBoxes through the row's handler; only codes not on the page go to the
            // server.
            var box = this.MaterialBoxes.FirstOrDefault(bx => boxCode.Equals(bx.Code, StringComparison.OrdinalIgnoreCase));
            if (box != null)
            {
                box.IsSelected = true;
                return;
            }

            MaterialBox scannedBox;
            try
            {
                scannedBox = await MaterialBoxHelper.GetAsync(boxCode);
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex, null);
                return;
            }
            // A fetched box is accepted only when it sits at a production station and holds a
            // positive quantity; each rejection shows a toast with the scanned code.
            if (scannedBox == null)
            {
                Toast.Default.Error("Invalid Material Box Code.", boxCode);
            }
            else if (scannedBox.StockStatus != WarehouseStatus.ProductionStation)
            {
                Toast.Default.Error("The box is still in the stock.", boxCode);
            }
            else if (scannedBox.Quantity <= 0)
            {
                Toast.Default.Error("The box is empty.", boxCode);
            }
            else
            {
                // The handler is attached so that a later untick, for example from Remove, takes
                // the box out again; the Id check keeps repeated scans of the same box to one
                // entry.
                box = scannedBox;
                if (!this.SelectedBoxes.Any(sb => sb.Id == box.Id))
                {
                    box.IsSelected = true;
                    box.PropertyChanged += this.MaterialBox_PropertyChanged;
                    this.SelectedBoxes.Add(box);
                }
            }
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The copy is taken now, so the list handed to Submit does not follow later changes to
            // SelectedBoxes.
            var boxes = this.SelectedBoxes.ToList();
            if (!this.IsSubmitting && boxes.Any())
            {
                MessageDialog.ConfirmToDo("Are you sure you want to return these material boxes?", () =>
                {
                    this.Submit(boxes);
                });
            }
        }

        private void DialogOK_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // OK stays disabled while a submit is running or nothing is selected.
            e.CanExecute = !this.IsSubmitting && this.SelectedBoxes.Any();
        }

        private async void Submit(IList<MaterialBox> boxes)
        {
            // IsSubmitting is checked again here because two confirmations can be queued before
            // the first submit starts.
            if (this.IsSubmitting || BusinessContent.Default.ProductionLine == null || !boxes.Any())
            {
                return;
            }

            try
            {
                this.IsSubmitting = true;
                var productionLineId = BusinessContent.Default.ProductionLine.Id;
                // For example, boxes with Ids 5, 5 and 7 are sent as [5, 7].
                var boxIds = boxes.Select(bx => bx.Id).Distinct().ToList();
                var materialReturn = await MaterialReturnHelper.CreateAsync(productionLineId, boxIds);
                if (materialReturn != null)
                {
                    MessageHost.Default.AddMessage(MessageLevel.Information, materialReturn.Number, "Successfully generated material return.",
                        MessageBehaviour.Toast);

                    // The page is not reloaded, so it shows fewer rows than the page size until
                    // the next load.
                    this.MaterialBoxes.RemoveIf(mb => boxIds.Contains(mb.Id));
                    this.SelectedBoxes.Clear();

                    // The return document always prints on success; box tags print only when
                    // AutoPrintBoxTags is set.
                    PrintHelper.Default.Print("ProductionMaterialReturn", materialReturn.Number, materialReturn.Id);

                    if (this.AutoPrintBoxTags)
                    {
                        var boxCodes = StringHelper.JoinArray(boxes.Select(bx => bx.Code).Distinct());
                        PrintHelper.Default.Print("BoxTag", boxCodes, boxIds);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex, null);
            }
            finally
            {
                this.IsSubmitting = false;
            }
        }

        private void PrintBoxTags_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!this.SelectedBoxes.Any())
            {
                return;
            }

            var dlg = new SelectBoxesDialog
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Title = Lang.Current.GetText("Select Boxes"),
                // Copies, so unticking in the dialog (even when cancelled) leaves the return selection alone.
                MaterialBoxes = this.SelectedBoxes.Select(sb => new MaterialBox
                {
                    Id = sb.Id, Code = sb.Code, MaterialId = sb.MaterialId, MaterialCode = sb.MaterialCode, MaterialName = sb.MaterialName,
                    MaterialSpecification = sb.MaterialSpecification, Quantity = sb.Quantity, IsSelected = true,
                }).ToList(),
                ShowInTaskbar = false,
                AllowMultiSelect = true,
            };

            // Nothing prints unless the dialog is confirmed with at least one box left ticked; the
            // codes and Ids come from the dialog's own selection.
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            var boxes = dlg.SelectedBoxes;
            if (boxes == null || !boxes.Any())
            {
                return;
            }

            var ids = boxes.Select(bx => bx.Id).ToList();
            var boxCodes = StringHelper.JoinArray(boxes.Select(bx => bx.Code));
            PrintHelper.Default.Print("BoxTag", boxCodes, ids);
        }

        /// <summary>
        /// Affects only the rows on the current page; each change goes through
        /// MaterialBox_PropertyChanged, and picks from other pages or scans stay untouched.
        /// </summary>
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var box in this.MaterialBoxes)
            {
                box.IsSelected = true;
            }
        }

        private void InverseSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles each row on this page, so a row that was ticked is removed from
            // SelectedBoxes and an unticked one is added.
            foreach (var box in this.MaterialBoxes)
            {
                box.IsSelected = !box.IsSelected;
            }
        }

        private void ClearSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Clears only this page; selected boxes that are not shown here stay in SelectedBoxes.
            foreach (var box in this.MaterialBoxes)
            {
                box.IsSelected = false;
            }
        }

        private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A new search always starts again from the first page using the current SearchWords.
            this.LoadMaterials(0);
        }
    }
}

/*
 * Collects material boxes to scrap for a production unit and submits them as one material scrap.
 * Materials are fetched a page at a time for the selected unit, task scope and material kinds. The
 * list reloads from page 0 when any of these dependency properties changes after the control has
 * loaded. A box reaches ScrappedItems either from the scrap command on a listed material or from a
 * scanned barcode, and both paths end in ScrapMaterialDialog. Submit sends the collected items,
 * then closes the popup and prints a tag for the new record. The barcode monitor is registered on
 * Loaded and removed on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// ScrapMaterialsBox.xaml 的交互逻辑
    /// </summary>
    public partial class ScrapMaterialsBox : UserControl
    {
        /// <summary>
        /// Besides driving the waiting indicator, this flag is the guard that makes LoadMaterials
        /// drop a request while another load is in flight.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(ScrapMaterialsBox));
        public static readonly DependencyProperty SelectedProductionUnitProperty = DependencyProperty.Register(nameof(SelectedProductionUnit), typeof(ProductionUnit), typeof(ScrapMaterialsBox));
        public static readonly DependencyProperty IsSubmittingProperty = DependencyProperty.Register(nameof(IsSubmitting), typeof(bool), typeof(ScrapMaterialsBox));
        public static readonly DependencyProperty ShowNormalMaterialsProperty = DependencyProperty.Register(nameof(ShowNormalMaterials), typeof(bool), typeof(ScrapMaterialsBox), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowSmallPieceMaterialsProperty = DependencyProperty.Register(nameof(ShowSmallPieceMaterials), typeof(bool), typeof(ScrapMaterialsBox), new PropertyMetadata(false));

        /// <summary>
        /// LoadMaterials compares the selected scope with AllTask using ==. Any other value,
        /// including null, filters by the current production order ids.
        /// </summary>
        static readonly OptionItem AllTask = new OptionItem("All");
        static readonly OptionItem CurrentProductionOrder = new OptionItem("Current Production Orders");
        public static readonly DependencyProperty SelectedTaskScopeProperty = DependencyProperty.Register(nameof(SelectedTaskScope), typeof(OptionItem), typeof(ScrapMaterialsBox), new PropertyMetadata(CurrentProductionOrder));
        public OptionItem[] TaskScopes { get; } = { CurrentProductionOrder, AllTask };

        /// <summary>
        /// The page size of 20 is also the page size sent with each material request.
        /// </summary>
        public PageCollection<ProductionUnitMaterial> MaterialBoxes { get; } = new PageCollection<ProductionUnitMaterial>(20);
        public ObservableCollection<MaterialScrapItem> ScrappedItems { get; } = new ObservableCollection<MaterialScrapItem>();

        public ScrapMaterialsBox()
        {
            InitializeComponent();
            // The production line comes first and the stations follow, so the default selection
            // below is the line. Setting SelectedProductionUnit here does not load anything,
            // because OnPropertyChanged only loads once IsLoaded is true; the Loaded handler does
            // the first load.
            ProductionUnits = new List<ProductionUnit>
            {
                BusinessContent.Default.ProductionLine
            };
            ProductionUnits.AddRange(BusinessContent.Default.ProductionStations);
            SelectedProductionUnit = ProductionUnits.FirstOrDefault();

            Loaded += new RoutedEventHandler(ScrapMaterialsBox_Loaded);
            Unloaded += ScrapMaterialsBox_Unloaded;
        }

        public ProductionUnit SelectedProductionUnit
        {
            get { return (ProductionUnit)GetValue(SelectedProductionUnitProperty); }
            set { SetValue(SelectedProductionUnitProperty, value); }
        }

        public List<ProductionUnit> ProductionUnits { get; }

        public OptionItem SelectedTaskScope
        {
            get { return (OptionItem)GetValue(SelectedTaskScopeProperty); }
            set { SetValue(SelectedTaskScopeProperty, value); }
        }

        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { this.SetValue(IsWaitingProperty, value); }
        }

        public bool IsSubmitting
        {
            get { return (bool)GetValue(IsSubmittingProperty); }
            set { this.SetValue(IsSubmittingProperty, value); }
        }

        public bool ShowNormalMaterials
        {
            get { return (bool)GetValue(ShowNormalMaterialsProperty); }
            set { this.SetValue(ShowNormalMaterialsProperty, value); }
        }

        public bool ShowSmallPieceMaterials
        {
            get { return (bool)GetValue(ShowSmallPieceMaterialsProperty); }
            set { this.SetValue(ShowSmallPieceMaterialsProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // These four properties are the inputs of the material query, so a change to any of
            // them restarts at page 0.
            if (e.Property == SelectedProductionUnitProperty
                || e.Property == ShowNormalMaterialsProperty || e.Property == ShowSmallPieceMaterialsProperty
                || e.Property == SelectedTaskScopeProperty)
            {
                if (IsLoaded)
                {
                    LoadMaterials(0);
                }
            }
        }

        private void ScrapMaterialsBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The barcode monitor is registered only while the control is loaded, and Unloaded
            // removes it again, so scans are not routed to a control that is off screen.
            LoadMaterials(0);

            BarcodeHelper.RegisterBarcodeMonitor(OnBarcodeInput, false);
        }

        private void ScrapMaterialsBox_Unloaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.UnregisterBarcodeMonitor(OnBarcodeInput);
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and exceptions are reported in a dialog
        /// instead of propagating. When no unit is selected, it only toggles IsWaiting and leaves
        /// the current page unchanged.
        /// </summary>
        private async void LoadMaterials(int pageIndex)
        {
            // A call made while a load is running is dropped rather than queued. For example, a
            // filter change during a slow load does not reload until another change or page
            // request arrives.
            if (IsWaiting)
            {
                return;
            }
            try
            {
                IsWaiting = true;
                var unit = this.SelectedProductionUnit;
                if (unit != null)
                {
                    // A null id list goes with the All scope. Otherwise the ids of the current
                    // production orders restrict the query.
                    var taskIds = (this.SelectedTaskScope == AllTask) ? null :
                        BusinessContent.Default.GetAllProductionOrderIds();
                    var boxes = await ProductionUnitMaterialHelper.GetProductionOrderMaterialsAsync(
                        unit.Id, taskIds, ShowNormalMaterials, ShowSmallPieceMaterials, null, MaterialBoxes.PageSize, pageIndex);
                    // A null result keeps the page that is already shown.
                    if (boxes != null)
                    {
                        MaterialBoxes.Assign(boxes);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // The flag is reset in finally, so a failed request does not block later loads.
                IsWaiting = false;
            }
        }

        private void Remove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only an item that is still in the list is offered for removal, and the removal
            // happens only after the user confirms.
            if (e.Parameter is MaterialScrapItem item)
            {
                if (ScrappedItems.Contains(item))
                {
                    MessageDialog.ConfirmToDo("Are you sure to remove this item?", () =>
                    {
                        ScrappedItems.Remove(item);
                    });
                }
            }
        }

        /// <summary>
        /// This returns true whenever the parsed code matches the box tag pattern, even if no box
        /// is found afterwards. Any other barcode returns false. Off the UI thread,
        /// Dispatcher.Invoke blocks until TrySelectBox reaches its first await, because
        /// TrySelectBox is async void.
        /// </summary>
        bool OnBarcodeInput(string barcode)
        {
            var boxCode = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out _);
            if (boxCode != null)
            {
                if (BusinessContent.Default.BoxTagCodeRegex.IsMatch(boxCode))
                {
                    if (CheckAccess())
                    {
                        TrySelectBox(boxCode);
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            TrySelectBox(boxCode);
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The current page is searched first, with a case-insensitive code match, which avoids a
        /// server call when the scanned box is already listed. Only on a miss is the server asked
        /// whether the box can be scrapped in the unit. In both paths, a box whose id is already in
        /// ScrappedItems is ignored without a message.
        /// </summary>
        async void TrySelectBox(string boxCode)
        {
            if (string.IsNullOrEmpty(boxCode))
            {
                return;
            }

            var unitMaterial = MaterialBoxes.FirstOrDefault(bx => boxCode.Equals(bx.MaterialBoxCode, StringComparison.OrdinalIgnoreCase));
            if (unitMaterial != null)
            {
                var materialBox = new MaterialBox
                {
                    Id = unitMaterial.MaterialBoxId,
                    Code = unitMaterial.MaterialBoxCode,
                    MaterialCode = unitMaterial.MaterialCode,
                    MaterialName = unitMaterial.MaterialName,
                    MaterialSpecification = unitMaterial.Specification,
                    Quantity = unitMaterial.Quantity,

                };
                // As with the server lookup below, a box already in ScrappedItems is skipped.
                if (!ScrappedItems.Any(sb => sb.MaterialBoxId == materialBox.Id))
                {
                    ScrapMaterial(materialBox);
                }
                return;
            }

            // With no unit selected, the server lookup falls back to the production line.
            var unit = SelectedProductionUnit ?? BusinessContent.Default.ProductionLine;

            MaterialBox box = null;
            try
            {
                box = await MaterialScrapHelper.GetBoxIfScrapableAsync(unit.Id, boxCode);
            }
            catch (Exception ex)
            {
                // A failed lookup is shown as a toast rather than a dialog, so scanning is not
                // interrupted by a modal window.
                Toast.Default.Exception(ex);
                return;
            }
            if (box == null)
            {
                // A null result covers every case where the server returns no box, and all of them
                // are reported with the same message.
                Toast.Default.Error("This box does not exist in this production unit.", boxCode);
            }
            else if (!ScrappedItems.Any(sb => sb.MaterialBoxId == box.Id))
            {
                ScrapMaterial(box);
            }
        }

        /// <summary>
        /// The dialog runs modally. An item is added only when the dialog returns true and provides
        /// an item, so cancelling leaves ScrappedItems unchanged.
        /// </summary>
        void ScrapMaterial(MaterialBox materialBox)
        {
            if (materialBox == null)
            {
                return;
            }
            // A quantity of zero or less is rejected before the dialog opens.
            if (materialBox.Quantity <= 0)
            {
                MessageDialog.Error(Window.GetWindow(this), "The box is empty.", materialBox.Code);
                return;
            }

            var dlg = new ScrapMaterialDialog
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                MaterialBox = materialBox,
            };
            if (dlg.ShowDialog() == true)
            {
                var item = dlg.MaterialScrapItem;
                if (item != null)
                {
                    ScrappedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// The scrapped items are turned back into MaterialBox entries for the picker, and the
        /// boxes the user keeps are printed as box tags. Nothing happens when the list is empty or
        /// the dialog is cancelled.
        /// </summary>
        private void PrintBoxTags_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ScrappedItems.Any())
            {
                // Every scrapped item starts out selected.
                var dlg = new SelectBoxesDialog
                {
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Title = Lang.Current.GetText("Select Boxes"),
                    ShowInTaskbar = false,
                    AllowMultiSelect = true,
                    MaterialBoxes = ScrappedItems.Select(sb => new MaterialBox
                    {
                        Id = sb.MaterialBoxId,
                        Code = sb.MaterialBoxCode,
                        MaterialCode = sb.MaterialCode,
                        MaterialName = sb.MaterialName,
                        MaterialSpecification = sb.Specification,
                        Quantity = sb.Quantity,
                        IsSelected = true,
                    }).ToList(),
                };
                if (dlg.ShowDialog() == true)
                {
                    var boxes = dlg.SelectedBoxes;
                    if (boxes?.Any() == true)
                    {
                        // All selected ids are passed on. The codes are de-duplicated before
                        // joining, so two entries with the same code contribute that code once to
                        // the print text.
                        var boxIds = boxes.Select(bx => bx.Id).ToList();
                        var boxCode = StringHelper.JoinArray(boxes.Select(bx => bx.Code).Distinct());
                        PrintHelper.Default.Print("BoxTag", boxCode, boxIds);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the barcode path, this path does not check whether the box is already in
        /// ScrappedItems before it opens the dialog.
        /// </summary>
        private void ScrapMaterial_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is ProductionUnitMaterial pum)
            {
                var materialBox = new MaterialBox
                {
                    Id = pum.MaterialBoxId,
                    Code = pum.MaterialBoxCode,
                    MaterialCode = pum.MaterialCode,
                    MaterialName = pum.MaterialName,
                    MaterialSpecification = pum.Specification,
                    Quantity = pum.Quantity,
                };
                ScrapMaterial(materialBox);
            }
        }

        private void Submit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!IsSubmitting && ScrappedItems.Any())
            {
                // The live ScrappedItems collection is passed, so the submission uses its contents
                // at confirmation time.
                MessageDialog.ConfirmToDo("Are you sure you want to submit this material scrap?", () =>
                {
                    Submit(ScrappedItems);
                });
            }
        }

        private void Submit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsSubmitting && ScrappedItems.Any();
        }

        /// <summary>
        /// The scrap is always created against the production line's id, whatever
        /// SelectedProductionUnit is. The IsSubmitting check repeats the guard from the command,
        /// because the confirmation callback runs later.
        /// </summary>
        private async void Submit(IEnumerable<MaterialScrapItem> items)
        {
            var unit = BusinessContent.Default.ProductionLine;
            if (!IsSubmitting && unit != null && items.Any())
            {
                try
                {
                    IsSubmitting = true;
                    var matScrap = await MaterialScrapHelper.CreateAsync(unit.Id, items);
                    // After success the popup closes and the scrap tag is printed. When the result
                    // is null, nothing is reported and the popup stays open.
                    if (matScrap != null)
                    {
                        MessageHost.Default.AddMessage(MessageLevel.Information, matScrap.Number, "Successfully generated material scrap.", MessageBehaviour.Toast);
                        AppStatus.Default.ClosePopup(this);
                        PrintHelper.Default.Print("MaterialScrapTag", matScrap.Number, matScrap.Id);
                    }
                }
                catch (Exception ex)
                {
                    MessageDialog.Exception(this, ex);
                }
                finally
                {
                    // The flag is reset in finally, so Submit_CanExecute enables the command again
                    // after a failure.
                    IsSubmitting = false;
                }
            }
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var para = e.Parameter as PaginationParameter;
            if (para != null)
            {
                LoadMaterials(para.PageIndex);
            }
        }
    }
}

/*
 * Lists the unloaded material boxes of the chosen production unit (the line or one of its
 * stations) one page of 20 at a time, lets the user check boxes by clicking or by scanning box-tag
 * barcodes, and turns the checked boxes into a material return, then prints the return and
 * optionally the box tags. SelectedBoxes is the selection that survives paging and searching; it
 * is kept in sync by a PropertyChanged handler attached to every row loaded or found, and each
 * reload re-checks rows whose MaterialBoxId it holds. Loading first runs on Loaded and again
 * whenever the selected unit changes afterwards. IsWaiting and IsSubmitting keep loads and submits
 * from overlapping.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient.BusinessComponents
{
	/// <summary>
	/// LineSideReturnMaterialsBox.xaml 的交互逻辑
	/// </summary>
	public partial class LineSideReturnMaterialsBox : UserControl
	{
		/// <summary>
		/// AddOwner reuses WaitingBox's IsWaiting dependency property rather than registering a new
		/// one.
		/// </summary>
		public readonly static DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(LineSideReturnMaterialsBox));
		public readonly static DependencyProperty SelectedProductionUnitProperty = DependencyProperty.Register(nameof(SelectedProductionUnit), typeof(ProductionUnit), typeof(LineSideReturnMaterialsBox));
		public readonly static DependencyProperty IsSubmittingProperty = DependencyProperty.Register(nameof(IsSubmitting), typeof(bool), typeof(LineSideReturnMaterialsBox));
		public readonly static DependencyProperty SelectedTabIndexProperty = DependencyProperty.Register(nameof(SelectedTabIndex), typeof(int), typeof(LineSideReturnMaterialsBox));

		/// <summary>
		/// Defaults to true, so a successful Submit also prints box tags unless this is turned off.
		/// </summary>
		public readonly static DependencyProperty AutoPrintBoxTagsProperty = DependencyProperty.Register(nameof(AutoPrintBoxTags), typeof(bool), typeof(LineSideReturnMaterialsBox), new PropertyMetadata(true));
		public readonly static DependencyProperty SearchWordsProperty = DependencyProperty.Register(nameof(SearchWords), typeof(string), typeof(LineSideReturnMaterialsBox));

		/// <summary>
		/// Holds only the current page; its PageSize of 20 is passed to every search.
		/// </summary>
		public PageCollection<ProductionUnitMaterial> Materials { get; } = new PageCollection<ProductionUnitMaterial>(20);
		/// <summary>
		/// Selected boxes across all pages and searches, matched by MaterialBoxId rather than by
		/// instance, since a reload may hand back new row objects for the same box.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<ProductionUnitMaterial> SelectedBoxes { get; private set; } = new System.Collections.ObjectModel.ObservableCollection<ProductionUnitMaterial>();

		public LineSideReturnMaterialsBox()
		{
			InitializeComponent();
			// The line comes first, so it becomes the initial SelectedProductionUnit; setting it
			// here loads nothing because OnPropertyChanged requires IsLoaded.
			this.ProductionUnits = new List<ProductionUnit>() { BusinessContent.Default.ProductionLine };
			this.ProductionUnits.AddRange(BusinessContent.Default.ProductionStations);
			this.SelectedProductionUnit = this.ProductionUnits.FirstOrDefault();
			this.Loaded += LineSideReturnMaterialsBox_Loaded;
			this.Unloaded += LineSideReturnMaterialsBox_Unloaded;
		}

		public ProductionUnit SelectedProductionUnit
		{
			get { return (ProductionUnit)this.GetValue(SelectedProductionUnitProperty); }
			set { this.SetValue(SelectedProductionUnitProperty, value); }
		}

		public List<ProductionUnit> ProductionUnits { get; }

		public int SelectedTabIndex
		{
			get { return (int)this.GetValue(SelectedTabIndexProperty); }
			set { this.SetValue(SelectedTabIndexProperty, value); }
		}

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
			if (e.Property == SelectedProductionUnitProperty && this.IsLoaded) //! 在窗口加载完成之前修改SelectedProductionUnit，将导致加载数据两次
			{
				this.LoadMaterials(0);
			}
		}

		private void LineSideReturnMaterialsBox_Loaded(object sender, RoutedEventArgs e)
		{
			this.LoadMaterials(0);
			// Paired with the unregister in Unloaded so the scan callback is held only while the
			// control is loaded.
			BarcodeHelper.RegisterBarcodeMonitor(OnBarcodeInput, false);
		}

		private void LineSideReturnMaterialsBox_Unloaded(object sender, RoutedEventArgs e)
		{
			BarcodeHelper.UnregisterBarcodeMonitor(OnBarcodeInput);
		}

		/// <summary>
		/// Async void, so callers don't wait; errors are shown in a dialog. A call made while a
		/// load is running is dropped, not queued, e.g. a page click during a search is ignored.
		/// </summary>
		private async void LoadMaterials(int pageIndex)
		{
			if (this.IsWaiting) { return; }
			try
			{
				this.IsWaiting = true;
				var productionUnit = this.SelectedProductionUnit;
				if (productionUnit != null)
				{
					// Line-side mode is chosen only when the selected unit is the very
					// ProductionLine object, not merely an equal one.
					var isLineSide = object.ReferenceEquals(productionUnit, BusinessContent.Default.ProductionLine);
					var pageData = await ProductionUnitMaterialHelper.SearchMaterialsPageAsync(productionUnit.Id, true, true, ProductionMaterialStatus.Unloaded, isLineSide, this.SearchWords, this.Materials.PageSize, pageIndex);
					if (pageData != null)
					{
						// The selected ids are captured before Assign replaces the rows;
						// IsSelected is restored before the handler is attached, so restoring a
						// check mark doesn't run the sync logic.
						var materialBoxIds = this.SelectedBoxes.Select(sb => sb.MaterialBoxId).ToList();
						this.Materials.Assign(pageData);
						foreach (var unit in pageData.Rows)
						{
							unit.IsSelected = materialBoxIds.Contains(unit.MaterialBoxId);
							unit.PropertyChanged += this.ProductionUnitMaterial_PropertyChanged;
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageDialog.Exception(this, ex);
			}
			finally
			{
				this.IsWaiting = false;
			}
		}

		/// <summary>
		/// Toggling a ProductionUnitMaterial fires the handler that updates SelectedBoxes.
		/// </summary>
		private void Select_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is ProductionUnitMaterial unitMaterial)
			{
				unitMaterial.IsSelected = !unitMaterial.IsSelected;
			}
			else if (e.Parameter is MaterialBox materialBox) //为了兼容原来的库存选择器，如果传递了MaterialBox
			{
				// No handler is attached to MaterialBox in this class, so this branch flips the
				// flag only and leaves SelectedBoxes unchanged.
				materialBox.IsSelected = !materialBox.IsSelected;
			}
		}

		/// <summary>
		/// Checking adds the row unless its box id is already present, so the same box seen on a
		/// reloaded page isn't added twice; unchecking removes the entry with that id, which may be
		/// a different instance from the sender.
		/// </summary>
		private void ProductionUnitMaterial_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ProductionUnitMaterial.IsSelected))
			{
				if (sender is ProductionUnitMaterial unit)
				{
					if (unit.IsSelected)
					{ //Checked
						if (!this.SelectedBoxes.Any(sb => sb.MaterialBoxId == unit.MaterialBoxId))
						{
							this.SelectedBoxes.Add(unit);
						}
					}
					else //Unchecked
					{
						var selectedBox = this.SelectedBoxes.FirstOrDefault(sb => sb.MaterialBoxId == unit.MaterialBoxId);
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
			if (e.Parameter is PaginationParameter pa)
			{
				this.LoadMaterials(pa.PageIndex);
			}
		}

		private void Remove_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Only an instance held in SelectedBoxes is acted on; unchecking it lets the handler
			// remove it.
			if (e.Parameter is ProductionUnitMaterial box && this.SelectedBoxes.Contains(box))
			{
				MessageDialog.ConfirmToDo("Are you sure to remove this box?", () =>
					{
						box.IsSelected = false;
						// The page may show this box as a newer, also checked instance.
						foreach (var unit in this.Materials.Where(m => m.MaterialBoxId == box.MaterialBoxId)) unit.IsSelected = false;
					}
				);
			}
		}

		private bool OnBarcodeInput(string barcode)
		{
			// The prefix is discarded; only the remaining code is tested against the box-tag
			// pattern.
			var boxCode = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out _); //忽略 Prefix
			if (boxCode != null && BusinessContent.Default.BoxTagCodeRegex.IsMatch(boxCode))
			{
				if (this.CheckAccess())
				{
					this.TrySelectBox(boxCode);
				}
				else
				{
					// Invoke blocks the calling thread until TrySelectBox reaches its first await
					// on the UI thread.
					this.Dispatcher.Invoke(() =>
					{
						this.TrySelectBox(boxCode);
					}, System.Windows.Threading.DispatcherPriority.Background);
				}
				// True only for codes matching the box-tag pattern; anything else returns false
				// untouched.
				return true;
			}
			return false;
		}

		private async void TrySelectBox(string boxCode)
		{
			if (string.IsNullOrEmpty(boxCode)) { return; }

			// The current page is searched first, ignoring case; checking a row found there goes
			// through the sync handler.
			var box = this.Materials.FirstOrDefault(bx => boxCode.Equals(bx.MaterialBoxCode, StringComparison.OrdinalIgnoreCase));
			if (box != null)
			{
				box.IsSelected = true;
			}
			else
			{
				try
				{
					// Not on the page, so the server is asked, within the selected unit or the
					// line when none is selected.
					box = await ProductionUnitMaterialHelper.FindBoxAsync((this.SelectedProductionUnit ?? BusinessContent.Default.ProductionLine).Id, boxCode);
				}
				catch (Exception ex)
				{
					MessageDialog.Exception(this, ex);
					return;
				}
				if (box == null)
				{
					Toast.Default.Error("This box does not exist in this production unit.", boxCode);
				}
				else if (box.Status == ProductionMaterialStatus.Loaded)
				{
					Toast.Default.Error("The box is in use.", boxCode);
				}
				else if (!this.SelectedBoxes.Any(sb => sb.MaterialBoxId == box.MaterialBoxId))
				{
					// A box already in SelectedBoxes is left as is; a new one gets the handler so
					// unchecking it later removes it.
					box.IsSelected = true;
					box.PropertyChanged += this.ProductionUnitMaterial_PropertyChanged;
					this.SelectedBoxes.Add(box);
				}
			}
		}

		private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var line = BusinessContent.Default.ProductionLine;
			// Snapshot taken before the confirmation, so the boxes submitted are those selected
			// when OK was pressed; the return is always created under the production line's id,
			// whichever unit is shown.
			var selectedBoxes = this.SelectedBoxes.ToList();
			if (!this.IsSubmitting && selectedBoxes.Any())
			{
				MessageDialog.ConfirmToDo("Are you sure you want to return these material boxes?", () =>
				{
					this.Submit(line.Id, selectedBoxes);
				});
			}
		}

		private void DialogOK_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !this.IsSubmitting && this.SelectedBoxes.Any();
		}

		/// <summary>
		/// The guard is checked again because the confirmation callback runs later and could follow
		/// an earlier submit. IsSubmitting is reset in finally, so after a failure the selection
		/// stays intact for a retry.
		/// </summary>
		private async void Submit(int productionUnitId, IList<ProductionUnitMaterial> boxes)
		{
			if (!this.IsSubmitting && productionUnitId > 0 && boxes.Any())
			{
				try
				{
					this.IsSubmitting = true;

					var boxIds = boxes.Select(bx => bx.MaterialBoxId).ToList();
					var materialReturn = await MaterialReturnHelper.CreateAsync(productionUnitId, boxIds);
					if (materialReturn != null)
					{
						MessageHost.Default.AddMessage(MessageLevel.Information, materialReturn.Number, "Successfully generated material return.", MessageBehaviour.Toast);

						// Returned boxes leave the current page and the selection only after the
						// server created the return.
						this.Materials.RemoveIf(mb => boxIds.Contains(mb.MaterialBoxId));
						this.SelectedBoxes.Clear();

						PrintHelper.Default.Print("ProductionMaterialReturn", materialReturn.Number, materialReturn.Id);
						if (this.AutoPrintBoxTags)
						{
							// Codes are made distinct before joining; the id list passed alongside
							// is not.
							var boxCodes = StringHelper.JoinArray((from bx in boxes select bx.MaterialBoxCode).Distinct());
							PrintHelper.Default.Print("BoxTag", boxCodes, boxIds);
						}
					}
				}
				catch (Exception ex)
				{
					MessageDialog.Exception(this, ex);
				}
				finally
				{
					this.IsSubmitting = false;
				}
			}
		}

		/// <summary>
		/// Lets the user reprint tags for a subset of the selected boxes without submitting; each
		/// entry is copied into a pre-checked MaterialBox for the dialog.
		/// </summary>
		private void PrintBoxTags_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.SelectedBoxes.Any())
			{
				var dlg = new SelectBoxesDialog()
				{
					Owner = Window.GetWindow(this),
					WindowStartupLocation = WindowStartupLocation.CenterOwner,
					Title = Lang.Current.GetText("Select Boxes"),
					ShowInTaskbar = false,
					AllowMultiSelect = true,
					MaterialBoxes = this.SelectedBoxes.Select(sb => new MaterialBox()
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
					if (boxes != null && boxes.Any())
					{
						var boxIds = (from bx in boxes select bx.Id).ToList();
						var boxCodes = StringHelper.JoinArray(from bx in boxes select bx.Code);

						PrintHelper.Default.Print("BoxTag", boxCodes, boxIds);
					}
				}
			}
		}

		/// <summary>
		/// Acts on the current page only; the handler adds each row to SelectedBoxes, and boxes
		/// selected on other pages are untouched.
		/// </summary>
		private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (var unit in this.Materials)
			{
				unit.IsSelected = true;
			}
		}

		/// <summary>
		/// Flips each row on the page: with three rows and one checked, two end up checked, and the
		/// handler adds and removes them in SelectedBoxes.
		/// </summary>
		private void InverseSelection_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (var unit in this.Materials)
			{
				unit.IsSelected = !unit.IsSelected;
			}
		}

		/// <summary>
		/// Clears the page's rows only; selections made on other pages stay in SelectedBoxes.
		/// </summary>
		private void ClearSelection_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			foreach (var unit in this.Materials)
			{
				unit.IsSelected = false;
			}
		}

		private void DataGridRowPreviewMouseDownHandler(object sender, MouseButtonEventArgs e)
		{
			UIHelper.DataGridRowPreviewMouseDownHandler(sender, e);
		}

		private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// A new search always starts again from page 0 with the current SearchWords.
			this.LoadMaterials(0);
		}
	}
}

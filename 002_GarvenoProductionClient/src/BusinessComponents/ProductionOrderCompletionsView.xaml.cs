/*
 * Lists the products of a production order with their status and counts the finished ones. The
 * user can filter the list to all, finished or unfinished products. Setting ProductionOrder runs
 * LoadProducts through OnPropertyChanged, which replaces Products and FinishedCount.
 * FilteredProducts is the default view over Products, so changing SelectedStatus only refreshes
 * that view and makes no server call. The initial status comes from a saved setting and falls back
 * to All.
 */
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Garveno.ProductionClient.BusinessComponents {
	/// <summary>
	/// ProductionOrderCompletionsView.xaml 的交互逻辑
	/// </summary>
	public partial class ProductionOrderCompletionsView : UserControl {
		public static readonly DependencyProperty ProductionOrderProperty = DependencyProperty.Register("ProductionOrder", typeof(ProductionOrder),
			typeof(ProductionOrderCompletionsView));

		public static readonly DependencyProperty SelectedStatusProperty = DependencyProperty.Register("SelectedStatus", typeof(OptionItem),
			typeof(ProductionOrderCompletionsView));

		/// <summary>
		/// Shares the busy flag of WaitingBox so a binding can show the busy indicator.
		/// </summary>
		public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(ProductionOrderCompletionsView));
		public static readonly DependencyProperty FinishedCountProperty = DependencyProperty.Register("FinishedCount", typeof(int),
			typeof(ProductionOrderCompletionsView));

		public ObservableCollection<Product> Products { get; private set; } = new ObservableCollection<Product>();

		/// <summary>
		/// Incremented by each LoadProducts call; a load applies its result and clears IsWaiting
		/// only if its number is still the latest.
		/// </summary>
		private int waitingVersion;

		/// <summary>
		/// ProductFilterPredicate compares the selected option by reference, so a selection only
		/// filters when it is one of these instances from StatusList.
		/// </summary>
		readonly OptionItem AllProducts = new OptionItem("All", "All");
		readonly OptionItem FinishedProducts = new OptionItem("Finished", "Finished");
		readonly OptionItem UnfinishedProducts = new OptionItem("Unfinished", "Unfinished");

		public ProductionOrderCompletionsView() {
			// GetDefaultView returns the one shared view of Products, so the filter also applies
			// to any other binding that uses that default view.
			this.FilteredProducts = CollectionViewSource.GetDefaultView(this.Products);
			this.FilteredProducts.Filter = this.ProductFilterPredicate;

			this.StatusList = new List<OptionItem> {
				this.AllProducts,
				this.FinishedProducts,
				this.UnfinishedProducts
			};

			var defaultStatus = Settings.Default.Get("ProductCompletions_Status", null);
			// A saved value matches case-insensitively, so "finished" selects FinishedProducts; a
			// missing or unknown value falls back to the first entry, All. This runs after
			// FilteredProducts is created because the SelectedStatus change handler refreshes that
			// view.
			this.SelectedStatus = StatusList.FirstOrDefault(s => s.EqualsValue<string>(defaultStatus, StringComparer.OrdinalIgnoreCase))
				?? StatusList.FirstOrDefault();
			this.InitializeComponent();
		}

		public ProductionOrder ProductionOrder {
			get { return (ProductionOrder)this.GetValue(ProductionOrderProperty); }
			set { this.SetValue(ProductionOrderProperty, value); }
		}

		public OptionItem SelectedStatus {
			get { return (OptionItem)this.GetValue(SelectedStatusProperty); }
			set { this.SetValue(SelectedStatusProperty, value); }
		}

		public bool IsWaiting {
			get { return (bool)this.GetValue(IsWaitingProperty); }
			set { this.SetValue(IsWaitingProperty, value); }
		}

		public int FinishedCount {
			get { return (int)this.GetValue(FinishedCountProperty); }
			set { this.SetValue(FinishedCountProperty, value); }
		}

		public List<OptionItem> StatusList { get; private set; }

		public ICollectionView FilteredProducts { get; }

		/// <summary>
		/// With no selection or with All, every product passes. Finished keeps only
		/// ProductionFinished, and Unfinished keeps Default and InProduction, so Cancelled and any
		/// other status appear only under All.
		/// </summary>
		private bool ProductFilterPredicate(object obj) {
			if (obj is Product product && SelectedStatus is var selectedOption && selectedOption is not null) {
				if (selectedOption == this.FinishedProducts) {
					return product.Status == ProductStatus.ProductionFinished;
				} else if (selectedOption == this.UnfinishedProducts) {
					return product.Status == ProductStatus.Default || product.Status == ProductStatus.InProduction;
				}
			}
			return true;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);

			if (e.Property == ProductionOrderProperty) {
				this.LoadProducts();
			} else if (e.Property == SelectedStatusProperty) {
				this.FilteredProducts.Refresh();
			}
		}

		private async void LoadProducts() {
			// A change that arrives while a load is running supersedes it; the older result is discarded.
			var version = ++this.waitingVersion;
			try {
				this.IsWaiting = true;

				// With no order set, no request is made and the list keeps its previous contents;
				// only the busy flag toggles.
				if(this.ProductionOrder is ProductionOrder order) {
					var products = await ProductionOrderHelper.GetProductStatusAsync(order.Id);
					if (version != this.waitingVersion) return;
					if(products is not null) {
						this.Products.Clear();
						this.Products.AddRange(products);
						// Counted over the whole list, not the filtered view: every status except
						// Default, InProduction and Cancelled counts as finished.
						this.FinishedCount = products.Count(pt => pt.Status != ProductStatus.Default
							&& pt.Status != ProductStatus.InProduction && pt.Status != ProductStatus.Cancelled);
					}
				}
			} catch (Exception ex) {
				MessageDialog.Exception(this, ex, null);
			} finally {
				// Only the latest load clears IsWaiting, so an older load that ends first leaves
				// the busy state in place for the one still running.
				if (version == this.waitingVersion) this.IsWaiting = false;
			}
		}

		private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e) {
			this.LoadProducts();
		}

		private void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			// Disabled until the control is loaded and while a load runs, which also blocks
			// repeated refreshes.
			e.CanExecute = this.IsLoaded && !this.IsWaiting;
		}
	}
}

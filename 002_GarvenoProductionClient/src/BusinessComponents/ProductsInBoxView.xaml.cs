/*
 * Shows the products in a material box and reloads them each time Box is set to a box.
 * OnPropertyChanged passes the new box to LoadProducts, which replaces Products with the server
 * result. A version counter makes the load for the latest box win, and IsWaiting stays set until
 * that load ends.
 */
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Garveno.ProductionClient.BusinessComponents {
	/// <summary>
	/// ProductsInBoxView.xaml 的交互逻辑
	/// </summary>
	public partial class ProductsInBoxView : UserControl {
		public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(ProductsInBoxView));
		public static readonly DependencyProperty BoxProperty = DependencyProperty.Register("Box", typeof(MaterialBox),
			typeof(ProductsInBoxView));

		public ObservableCollection<Product> Products { get; private set; } = new ObservableCollection<Product>();

		/// <summary>
		/// Incremented by each LoadProducts call and checked after the await and in the finally
		/// block.
		/// </summary>
		private int waitingVersion;

		public ProductsInBoxView() {
			this.InitializeComponent();
		}

		public bool IsWaiting {
			get { return (bool)this.GetValue(IsWaitingProperty); }
			set { this.SetValue(IsWaitingProperty, value); }
		}

		public MaterialBox Box {
			get { return (MaterialBox)this.GetValue(BoxProperty); }
			set { this.SetValue(BoxProperty, value); }
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);
			if (e.Property == BoxProperty) {
				// Setting Box to null loads nothing and leaves the previous box's products listed.
				if(e.NewValue is MaterialBox box) {
					this.LoadProducts(box);
				}
			}
		}

		private async void LoadProducts(MaterialBox box) {
			// Switching boxes during a load supersedes it, so the list never shows the previous
			// box's result.
			var version = ++this.waitingVersion;
			try {
				this.IsWaiting = true;
				var products = await MaterialBoxHelper.GetProductsInBoxAsync(box.Id);
				if (version != this.waitingVersion) return;
				// A null result leaves the prior list in place; only a non-null result replaces
				// it.
				if (products is not null) {
					this.Products.Clear();
					this.Products.AddRange(products);
				}
			} catch (System.Exception ex) {
				MessageDialog.Exception(ex);
			} finally {
				// An older load that finishes late does not clear the busy flag that belongs to
				// the newer load.
				if (version == this.waitingVersion) this.IsWaiting = false;
			}
		}
	}
}

/*
 * Lets the user tick products, fills Products from a material box via LoadBoxProducts, and on OK
 * returns the ticked ones in SelectedProducts. Selection is kept in each Product's IsSelected
 * flag; the bulk commands change those flags, and OK collects them when closing.
 */
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Garveno.ProductionClient
{
	/// <summary>选择产品</summary>
	public partial class SelectProductsDialog : Window
	{
		public static readonly DependencyProperty AllowMultiSelectProperty = DependencyProperty.Register(nameof(AllowMultiSelect), typeof(bool), typeof(SelectProductsDialog));
		public bool AllowMultiSelect
		{
			get { return (bool)GetValue(AllowMultiSelectProperty); }
			set { SetValue(AllowMultiSelectProperty, value); }
		}

		public ObservableCollection<Product> Products { get; private set; } = new ObservableCollection<Product>();
		/// <summary>
		/// Stays null until OK succeeds, so a cancelled dialog leaves it null.
		/// </summary>
		public List<Product> SelectedProducts { get; private set; }

		public SelectProductsDialog()
		{
			InitializeComponent();
		}

		private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var selectedProducts = Products.Where(p => p.IsSelected).ToList();
			// With nothing ticked, OK does nothing and the dialog stays open.
			if (selectedProducts.Any())
			{
				SelectedProducts = selectedProducts;
				DialogResult = true;
				Close();
			}
		}
		private void DialogCancel_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void ClearSelection_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Clearing works regardless of AllowMultiSelect, unlike invert and select-all.
			foreach (var item in Products)
			{
				item.IsSelected = false;
			}
		}
		private void InverseSelection_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (AllowMultiSelect)
			{
				foreach (var item in Products)
				{
					item.IsSelected = !item.IsSelected;
				}
			}
		}

		private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SelectAll();
		}
		public void SelectAll()
		{
			if (AllowMultiSelect)
			{
				foreach (var item in Products)
				{
					item.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// The constructor loads nothing, so Products stays empty until this is called. The list is
		/// replaced only on a non-null result, and errors are shown in a dialog rather than thrown,
		/// since the method is async void.
		/// </summary>
		public async void LoadBoxProducts(int boxId)
		{
			try
			{
				var products = await MaterialBoxHelper.GetProductsInBoxAsync(boxId);
				if (products != null)
				{
					Products.Clear();
					Products.AddRange(products);
				}
			}
			catch (Exception ex)
			{
				MessageDialog.Exception(ex);
			}
		}
	}
}

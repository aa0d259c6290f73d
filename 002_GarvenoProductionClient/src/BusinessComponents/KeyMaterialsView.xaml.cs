/*
 * Shows one page of key materials for a set of work cards, filtered by the search words. It
 * reloads when the control loads, when a search runs, or when a pagination command asks for
 * another page. Every path goes through LoadKeyMaterials, which uses IsWaiting as a busy guard: a
 * request made while a load is running is dropped, not queued.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient.BusinessComponents {
	/// <summary>
	/// KeyMaterialsView.xaml 的交互逻辑
	/// </summary>
	public partial class KeyMaterialsView : UserControl {
		public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(KeyMaterialsView));

		public static readonly DependencyProperty SearchWordsProperty = DependencyProperty.Register("SearchWords", typeof(string),
			typeof(KeyMaterialsView));

		public KeyMaterialsView() {
			this.InitializeComponent();
			this.Loaded += KeyMaterialsView_Loaded;
		}

		public List<int> WorkCardIds { get; set; }

		public string SearchWords {
			get { return (string)this.GetValue(SearchWordsProperty); }
			set { this.SetValue(SearchWordsProperty, value); }
		}

		public bool IsWaiting {
			get { return (bool)this.GetValue(IsWaitingProperty); }
			set { this.SetValue(IsWaitingProperty, value); }
		}

		public PageCollection<ProductKeyMaterialPair> KeyMaterials { get; } = new PageCollection<ProductKeyMaterialPair>(50);

		private void KeyMaterialsView_Loaded(object sender, RoutedEventArgs e) {
			this.LoadKeyMaterials(0);
		}

		private async void LoadKeyMaterials(int pageIndex) {
			// Returns at once while a load is running, so a search or page change made during that
			// time is ignored rather than deferred.
			if(this.IsWaiting) return;
			try {
				this.IsWaiting = true;
				// The list is emptied before the request, so it stays empty if the call throws or
				// returns null.
				this.KeyMaterials.Clear();
				var page = await ProductionHelper.GetWorkCardKeyMaterialsAsync(this.WorkCardIds, this.SearchWords, this.KeyMaterials.PageSize, pageIndex);
				if(page is not null) {
					this.KeyMaterials.Assign(page);
				}
			} catch (Exception ex) {
				MessageDialog.Exception(ex);
			} finally {
				this.IsWaiting = false;
			}
		}

		private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e) {
			if(e.Parameter is PaginationParameter pagination) {
				// Only a PaginationParameter is acted on; any other command parameter does
				// nothing.
				this.LoadKeyMaterials(pagination.PageIndex);
			}
		}

		private void Search_Executed(object sender, ExecutedRoutedEventArgs e) {
			// A new search always starts again at the first page, index 0.
			this.LoadKeyMaterials(0);
		}
	}
}

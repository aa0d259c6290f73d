/*
 * Lists the current production line's unfinished stock transfers, shows the material boxes of the
 * selected transfer, and confirms receipt on the server. Loading starts on the Loaded event and
 * again on Refresh. A change of SelectedStockTransfer is picked up in OnPropertyChanged and starts
 * a box fetch. Confirming passes from the command handler through a yes/no prompt to
 * ConfirmReceive, which drops the transfer from the list and refreshes the line's materials.
 * IsLoading and IsSubmitting also act as guards that stop a second load or submit while one is
 * running.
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
	/// <summary>接收物料对话框</summary>
	public partial class ReceiveMaterialDialog : Window
	{
		public ObservableCollection<StockTransfer> StockTransfers { get; } = new ObservableCollection<StockTransfer>();

		/// <summary>
		/// Bumped on every selection change; each box fetch compares its captured copy with this to
		/// tell whether it is still the latest.
		/// </summary>
		private int loadingBoxesVersion;

		public ReceiveMaterialDialog()
		{
			InitializeComponent();

			Loaded += ReceiveMaterialDialog_Loaded;
		}

		public static readonly DependencyProperty SelectedStockTransferProperty
			= DependencyProperty.Register(nameof(SelectedStockTransfer), typeof(StockTransfer), typeof(ReceiveMaterialDialog));
		public StockTransfer SelectedStockTransfer
		{
			get { return (StockTransfer)GetValue(SelectedStockTransferProperty); }
			set { SetValue(SelectedStockTransferProperty, value); }
		}

		public static readonly DependencyProperty MaterialBoxesProperty
			= DependencyProperty.Register(nameof(MaterialBoxes), typeof(List<MaterialBox>), typeof(ReceiveMaterialDialog));
		public List<MaterialBox> MaterialBoxes
		{
			get { return (List<MaterialBox>)GetValue(MaterialBoxesProperty); }
			set { SetValue(MaterialBoxesProperty, value); }
		}

		public static readonly DependencyProperty IsLoadingProperty
			= DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(ReceiveMaterialDialog));
		public bool IsLoading
		{
			get { return (bool)GetValue(IsLoadingProperty); }
			set { SetValue(IsLoadingProperty, value); }
		}

		public static readonly DependencyProperty IsLoadingBoxesProperty
			= DependencyProperty.Register(nameof(IsLoadingBoxes), typeof(bool), typeof(ReceiveMaterialDialog));
		public bool IsLoadingBoxes
		{
			get { return (bool)GetValue(IsLoadingBoxesProperty); }
			set { SetValue(IsLoadingBoxesProperty, value); }
		}

		public static readonly DependencyProperty IsSubmittingProperty
			= DependencyProperty.Register(nameof(IsSubmitting), typeof(bool), typeof(ReceiveMaterialDialog));
		public bool IsSubmitting
		{
			get { return (bool)GetValue(IsSubmittingProperty); }
			set { SetValue(IsSubmittingProperty, value); }
		}

		private void ReceiveMaterialDialog_Loaded(object sender, RoutedEventArgs e)
		{
			LoadData();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// Every dependency property change passes through here; only a change of the selection
			// starts a box reload.
			if (e.Property == SelectedStockTransferProperty)
			{
				OnSelectedStockTransferChanged();
			}
		}

		// 从服务端加载数据
		private async void LoadData()
		{
			if (IsLoading)
			{
				return;
			}

			try
			{
				IsLoading = true;
				var unit = BusinessContent.Default.ProductionLine;
				if (unit != null)
				{
					var stockTransfers = await ProductionUnitHelper.GetUnfinishedStockTransfersAsync(unit.Id);
					if (stockTransfers != null)
					{
						// A null result keeps the previous list on screen.
						StockTransfers.Clear();
						StockTransfers.AddRange(stockTransfers);
						// 刷新选中的项
						if (SelectedStockTransfer != null)
						{
							// Re-points the selection at the fresh object with the same Id; a
							// transfer no longer listed becomes null, which clears MaterialBoxes.
							SelectedStockTransfer = stockTransfers.FirstOrDefault(st => st.Id == SelectedStockTransfer.Id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageDialog.Exception(ex);
			}
			finally
			{
				IsLoading = false;
			}
		}

		// 选中项更改事件：加载对应的物料箱
		private async void OnSelectedStockTransferChanged()
		{
			// Captured before awaiting; a quick reselect makes the older request drop its result.
			var version = ++loadingBoxesVersion;
			var newItem = SelectedStockTransfer;
			if (newItem != null)
			{
				try
				{
					IsLoadingBoxes = true;
					var boxes = await ProductionUnitHelper.GetStockTransferBoxesAsync(newItem.Id);
					if (version != loadingBoxesVersion)
						return;
					MaterialBoxes = boxes;
				}
				catch (Exception ex)
				{
					MessageDialog.Exception(ex);
				}
				finally
				{
					// Only the newest request clears the flag, so an older one finishing first
					// leaves the indicator on for the newer one.
					if (version == loadingBoxesVersion)
						IsLoadingBoxes = false;
				}
			}
			else
			{
				// Clearing the selection also clears the previous transfer's boxes.
				MaterialBoxes = null;
				IsLoadingBoxes = false;
			}
		}

		// IOC 关闭按钮
		private void DialogClose_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Setting DialogResult requires the window to have been shown with ShowDialog; WPF
			// throws otherwise.
			DialogResult = false;
			Close();
		}

		// IOC 确认按钮
		private void ConfirmReceive_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (IsSubmitting)
			{
				return;
			}

			// 选中要接收的领料单
			var stockTransfer = SelectedStockTransfer;
			// Captured so the prompt's callback receives the transfer named in the prompt, even if
			// the selection changes afterwards.
			if (stockTransfer != null)
			{
				// 询问确认窗口继续操作
				MessageDialog.ConfirmToDo(
					"Are you sure to receive this batch of material?",
					() => ConfirmReceive(stockTransfer),
					stockTransfer.Number);
			}
		}

		// 提交数据到服务端
		private async void ConfirmReceive(StockTransfer stockTransfer)
		{
			// Checked again because ConfirmReceive runs from the prompt's callback, not straight
			// from the command handler.
			if (IsSubmitting)
			{
				return;
			}

			try
			{
				IsSubmitting = true;
				var received = await ProductionUnitHelper.ConfirmReceiveStockTransferAsync(stockTransfer.Id);
				if (received)
				{
					Toast.Default.Information("Materials has been received.", stockTransfer.Number);

					// Removed locally instead of reloading; the Contains check allows for the list
					// having been replaced by a Refresh meanwhile.
					if (StockTransfers.Contains(stockTransfer))
					{
						StockTransfers.Remove(stockTransfer);
					}

					// IsSubmitting stays true until this refresh finishes, so the confirm command
					// keeps returning early until then.
					await BusinessContent.Default.ProductionLine?.RefreshMaterials();
				}
			}
			catch (Exception ex)
			{
				MessageDialog.Exception(ex);
			}
			finally
			{
				IsSubmitting = false;
			}
		}

		// IOC 刷新按钮
		private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			LoadData();
		}
	}
}

/*
 * Lists the materials on the current production line that are not yet boxed, and packs a chosen
 * quantity of one into a new box. LoadMaterials fills the list on load and on Refresh, and skips
 * the call while a load is already running. BoxPacking_Executed asks for the quantity through a
 * dialog capped at the remaining amount. BoxPacking then sends it to the server, subtracts the
 * packed amount from the row, removes the row once nothing remains and prints the new box's tag.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Dialogs;

namespace Garveno.ProductionClient.Panels
{
    /// <summary>
    /// 物料装箱面板
    /// </summary>
    public partial class MaterialBoxingPanel : UserControl
    {
        /// <summary>
        /// IsWaiting 依赖属性
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty =
            DependencyProperty.Register("IsWaiting", typeof(bool), typeof(MaterialBoxingPanel));

        /// <summary>
        /// 待装箱的物料列表
        /// </summary>
        public ObservableCollection<MaterialQuantity> Materials { get; } = new ObservableCollection<MaterialQuantity>();

        /// <summary>
        /// Loading is deferred to the Loaded event rather than done during construction.
        /// </summary>
        public MaterialBoxingPanel()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(MaterialBoxingPanel_Loaded);
        }

        // properties =========================

        /// <summary>
        /// 等待状态属性
        /// </summary>
        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        // event methods =========================

        private void MaterialBoxingPanel_Loaded(object sender, RoutedEventArgs e)
        {
            LoadMaterials();
        }

        /// <summary>
        /// 从服务器加载待装箱的物料列表
        /// </summary>
        private async void LoadMaterials()
        {
            // A load requested while another is running is dropped.
            if (IsWaiting)
            {
                return;
            }

            try
            {
                IsWaiting = true;

                var materials = await Remote.ProductionUnitHelper.GetUnboxedMaterialsAsync(
                    BusinessContent.Default.ProductionLine.Id);

                // A null result keeps the current list.
                if (materials != null)
                {
                    Materials.Clear();
                    Materials.AddRange(materials);
                }
            }
            catch (Exception ex)
            {
                // On failure the list keeps its previous contents.
                MessageDialog.Exception(ex);
            }
            finally
            {
                // Cleared in finally so that a failed load does not block later loads.
                IsWaiting = false;
            }
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadMaterials();
        }

        private void BoxPacking_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var material = e.Parameter as MaterialQuantity;
            if (material != null)
            {
                var dialog = new MaterialBoxingDialog()
                {
                    Owner = Window.GetWindow(this),
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Material = new Material()
                    {
                        Id = material.MaterialId,
                        Code = material.MaterialCode,
                        Name = material.MaterialName,
                        Specification = material.MaterialSpec,
                    },
                    Quantity = material.Quantity,
                    MaxQuantity = material.Quantity,
                };

                // The dialog result is checked again here: only a confirmed quantity above zero
                // and no more than the row's quantity is packed. For example, 12 on hand allows
                // any q with 0 < q <= 12.
                if (dialog.ShowDialog() == true && dialog.Quantity > 0 && dialog.Quantity <= material.Quantity)
                {
                    BoxPacking(material, dialog.Quantity);
                }
            }
        }

        private async void BoxPacking(MaterialQuantity material, double quantity)
        {
            // Without a current production line, nothing is sent.
            var productionLine = BusinessContent.Default.ProductionLine;
            if (productionLine != null)
            {
                try
                {
                    var box = await Remote.ProductionHelper.PackingOutputMaterialsAsync(
                        productionLine.Id, material.MaterialId, quantity);

                    if (box != null)
                    {
                        // Subtracts the quantity the server reports for the box rather than the
                        // requested one. For example, 12 on hand and a box of 5 leave 7; the row
                        // is removed once it reaches zero or below.
                        material.Quantity -= box.Quantity;
                        if (material.Quantity <= 0)
                        {
                            Materials.Remove(material);
                        }

                        // The tag is printed only after the box has been created.
                        PrintHelper.Default.Print("BoxTag", box.Code, box.Id);
                        // 已创建箱子
                        MessageHost.Default.AddMessage(MessageLevel.Information,
                            "The new boxes have been created.", box.Code, MessageBehaviour.Toast);
                    }
                }
                catch (Exception ex)
                {
                    // On failure the row's quantity stays unchanged.
                    MessageDialog.Exception(ex);
                }
            }
        }
    }
}

/*
 * Lets an operator enter extra quantities for the materials of one production order and submit
 * them as a supplement. On load it uses the orders already in ProductionOrders, or fetches the
 * orders of the current line's work cards, and selects the first one. Every change of
 * SelectedProductionOrder reloads Materials. Quantity changes on loaded materials update
 * SelectedMaterialCount and SelectedMaterialTypes, which in turn enable the OK command. Confirming
 * sends the positive quantities against the order's material claim, then shows a toast, closes the
 * popup and prints a tag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.Client;
using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;

namespace Garveno.ProductionClient.BusinessComponents
{
    public partial class SupplementMaterialsBox : UserControl
    {
        public SupplementMaterialsBox()
        {
            InitializeComponent();

            // Loaded can fire again whenever the control is re-added to a visual tree, so the
            // check below runs on each of those occasions.
            this.Loaded += SupplementMaterialsBox_Loaded;
        }

        /// <summary>
        /// Reuses the property identifier defined on WaitingBox instead of registering a new one,
        /// so both types share one IsWaiting property.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(SupplementMaterialsBox));

        public static readonly DependencyProperty SelectedProductionOrderProperty = DependencyProperty.Register(
            "SelectedProductionOrder",
            typeof(ProductionOrder),
            typeof(SupplementMaterialsBox));

        /// <summary>
        /// Setting this list never changes the selection by itself; only a change of
        /// SelectedProductionOrder triggers a materials reload.
        /// </summary>
        public static readonly DependencyProperty ProductionOrdersProperty = DependencyProperty.Register(
            "ProductionOrders",
            typeof(List<ProductionOrder>),
            typeof(SupplementMaterialsBox));

        /// <summary>
        /// Number of materials with a positive quantity, kept by RefreshSelectionSummary and read
        /// by DialogOK_CanExecute to enable OK.
        /// </summary>
        public static readonly DependencyProperty SelectedMaterialTypesProperty = DependencyProperty.Register(
            "SelectedMaterialTypes",
            typeof(int),
            typeof(SupplementMaterialsBox));

        /// <summary>
        /// Sum of all positive quantities across Materials.
        /// </summary>
        public static readonly DependencyProperty SelectedMaterialCountProperty = DependencyProperty.Register(
            "SelectedMaterialCount",
            typeof(double),
            typeof(SupplementMaterialsBox));

        /// <summary>
        /// True while Submit awaits the server, which blocks a second submission and disables OK.
        /// </summary>
        public static readonly DependencyProperty IsSubmittingProperty = DependencyProperty.Register(
            "IsSubmitting",
            typeof(bool),
            typeof(SupplementMaterialsBox));

        private void SupplementMaterialsBox_Loaded(object sender, RoutedEventArgs e)
        {
            // A list that was already supplied only needs a selection; otherwise the orders are
            // fetched first.
            if (this.ProductionOrders == null || !this.ProductionOrders.Any())
            {
                this.LoadProductionOrders();
            }
            else
            {
                this.SelectedProductionOrder = this.ProductionOrders.FirstOrDefault();
            }
        }

        /// <summary>
        /// 加载生产订单
        /// </summary>
        private async void LoadProductionOrders()
        {
            var productionLine = BusinessContent.Default.ProductionLine;
            if (productionLine != null)
            {
                // Several work cards may share an order, so the ids are de-duplicated, e.g. cards
                // on orders 7, 7 and 9 give [7, 9]; with no line or no ids nothing is loaded or
                // selected.
                var productionOrderIds = productionLine.WorkCards.Select(wc => wc.ProductionOrderId).Distinct().ToList();
                if (productionOrderIds.Any())
                {
                    try
                    {
                        this.IsWaiting = true;
                        var productionOrders = await ProductionOrderHelper.GetListAsync(productionOrderIds);
                        if (productionOrders != null)
                        {
                            // Assigning the list inside the wait does not start a materials load,
                            // because only the selected order triggers one.
                            this.ProductionOrders = productionOrders.ToList();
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

                    // Selected after the finally, so the resulting LoadMaterials call keeps IsWaiting
                    // set until the materials have loaded.
                    this.SelectedProductionOrder = this.ProductionOrders?.FirstOrDefault();
                }
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Fires on every change, including to null, in which case LoadMaterials leaves the
            // current rows unchanged.
            if (e.Property == SelectedProductionOrderProperty)
            {
                this.LoadMaterials();
            }
        }

        public bool IsWaiting
        {
            get { return (bool)this.GetValue(IsWaitingProperty); }
            set { this.SetValue(IsWaitingProperty, value); }
        }

        public ProductionOrder SelectedProductionOrder
        {
            get { return (ProductionOrder)this.GetValue(SelectedProductionOrderProperty); }
            set { this.SetValue(SelectedProductionOrderProperty, value); }
        }

        public List<ProductionOrder> ProductionOrders
        {
            get { return (List<ProductionOrder>)this.GetValue(ProductionOrdersProperty); }
            set { this.SetValue(ProductionOrdersProperty, value); }
        }

        public int SelectedMaterialTypes
        {
            get { return (int)this.GetValue(SelectedMaterialTypesProperty); }
            set { this.SetValue(SelectedMaterialTypesProperty, value); }
        }

        public double SelectedMaterialCount
        {
            get { return (double)this.GetValue(SelectedMaterialCountProperty); }
            set { this.SetValue(SelectedMaterialCountProperty, value); }
        }

        public bool IsSubmitting
        {
            get { return (bool)this.GetValue(IsSubmittingProperty); }
            set { this.SetValue(IsSubmittingProperty, value); }
        }

        /// <summary>
        /// The same collection instance is cleared and refilled rather than replaced, so bindings
        /// to it keep working.
        /// </summary>
        public ObservableCollection<WorkCardMaterial> Materials { get; private set; } = new ObservableCollection<WorkCardMaterial>();

        private int waitingVersion;

        /// <summary>
        /// 加载物料
        /// </summary>
        private async void LoadMaterials()
        {
            // A selection change that arrives while a load is running supersedes it, and the
            // older result is discarded.
            var version = ++this.waitingVersion;

            try
            {
                this.IsWaiting = true;
                var productionOrder = this.SelectedProductionOrder;
                if (productionOrder != null)
                {
                    var page = await WorkCardMaterialHelper.GetPageAsync(productionOrder.Id, false, 50, 0);
                    if (version != this.waitingVersion) return;
                    if (page != null)
                    {
                        // Rows are cleared only once a page has arrived, so a failed call or a
                        // null page keeps the previous rows.
                        this.Materials.Clear();
                        foreach (var material in page.Rows)
                        {
                            // Every row starts at zero, meaning not selected, and the reset
                            // happens before subscribing so it raises no summary update.
                            material.Quantity = 0;
                            material.PropertyChanged += this.Material_PropertyChanged;
                            this.Materials.Add(material);
                        }
                        this.RefreshSelectionSummary();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex, null);
            }
            finally
            {
                if (version == this.waitingVersion) this.IsWaiting = false;
            }
        }

        private void Material_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Quantity")
            {
                this.RefreshSelectionSummary();
            }
        }

        private void RefreshSelectionSummary()
        {
            // Example: quantities 2, 0 and 3.5 give a count of 5.5 and two material types.
            this.SelectedMaterialCount = this.Materials.Where(mt => mt.Quantity > 0).Sum(mt => mt.Quantity);
            this.SelectedMaterialTypes = this.Materials.Where(mt => mt.Quantity > 0).Count();
        }

        private void CalculatorSubtract_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is WorkCardMaterial material)
            {
                // Clamped at zero, e.g. 0.5 becomes Math.Max(0, -0.5) = 0 rather than a negative
                // quantity.
                material.Quantity = Math.Max(0, material.Quantity - 1);
            }
        }

        private void CalculatorAddition_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is WorkCardMaterial material)
            {
                material.Quantity += 1;
            }
        }

        private void ToggleKeyboard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is WorkCardMaterial material)
            {
                var dialog = new NumericKeyboardDialog
                {
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Title = material.MaterialCode,
                    Message = string.Format("{0}\n{1}", material.MaterialName, material.MaterialSpec),
                    Value = material.Quantity,
                    ValueValidation = (value) => value >= 0,
                    ShowInTaskbar = false,
                };
                var result = dialog.ShowDialog();
                // Only a confirmed positive value replaces the quantity; a cancelled dialog or an
                // entered 0 leaves the current quantity as it is.
                if (result == true && dialog.Value > 0)
                {
                    material.Quantity = dialog.Value;
                }
            }
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var productionOrder = this.SelectedProductionOrder;
            if (productionOrder == null)
            {
                MessageDialog.Error("Please select a production order.", null);
                return;
            }

            // The supplement is created against the order's material claim, so an order without
            // one cannot be submitted.
            if (productionOrder.MaterialClaimId == null)
            {
                MessageDialog.Error("There is no material claim for this production order.", null);
                return;
            }

            // The list is taken at this moment and captured by the confirmation callback, so it is
            // the rows chosen here that get submitted.
            var selectedMaterials = this.Materials.Where(mt => mt.Quantity > 0).ToList();
            if (selectedMaterials.Any())
            {
                MessageDialog.ConfirmToDo("Are you sure you want to submit the material supplement?", () =>
                {
                    this.Submit(productionOrder.MaterialClaimId.Value, productionOrder.Id, selectedMaterials);
                }, null, false);
            }
            else
            {
                MessageDialog.Error("Please enter the supplement material quantity.", null);
            }
        }

        private void DialogOK_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Rechecked by WPF's command system to enable or disable OK; DialogOK_Executed still
            // validates the order and claim itself.
            e.CanExecute = this.SelectedProductionOrder != null && this.SelectedMaterialTypes > 0 && !this.IsSubmitting;
        }

        private async void Submit(int materialClaimId, int productionOrderId, IEnumerable<WorkCardMaterial> materials)
        {
            // Guards against a second submission while one is in flight, and against an empty
            // list.
            if (this.IsSubmitting || materials == null || !materials.Any())
            {
                return;
            }

            // Only the material id and quantity of each row are sent.
            var materialQuantities = materials.Select(mt => new MaterialQuantity
            {
                MaterialId = mt.MaterialId,
                Quantity = mt.Quantity,
            }).ToList();
            try
            {
                this.IsSubmitting = true;
                var materialSupplement = await MaterialSupplementHelper.CreateAsync(materialClaimId, productionOrderId, materialQuantities);
                // The toast, closing the popup and printing the tag happen only when the server
                // returns a supplement; on an exception the popup stays open and the error is
                // shown.
                if (materialSupplement != null)
                {
                    // Toast 消息
                    MessageHost.Default.AddMessage(MessageLevel.Information, materialSupplement.Number, "Successfully generated material supplement.", MessageBehaviour.Toast);

                    // 关闭取消FlyoutView
                    AppStatus.Default.ClosePopup(this);

                    PrintHelper.Default.Print("MaterialSupplementTag", materialSupplement.Number, materialSupplement.Id);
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
    }
}

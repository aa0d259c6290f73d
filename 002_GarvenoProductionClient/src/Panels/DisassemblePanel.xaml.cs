/*
 * Shows the bill of materials for a production unit's disassembly work card, lets the operator
 * enter returned quantities and reports the disassembly when it is finished. Setting
 * ProductionUnit, either when the panel loads or after business initialization, subscribes to that
 * unit's WorkCards and picks the first card marked with DisassembleFlag. Each WorkCard change
 * starts LoadMaterials, which fills Materials asynchronously; the waitingVersion counter lets only
 * the newest load write rows or clear IsWaiting. The quantity commands act only while the card is
 * InProduction, and Finish sends every positive quantity before marking the card Finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Garveno.Client;

using Garveno.ProductionClient.Dialogs;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using Garveno.ProductionClient.BusinessComponents;

namespace Garveno.ProductionClient.Panels
{
    /// <summary>
    /// Interaction logic for DisassemblePanel.xaml
    /// </summary>
    public partial class DisassemblePanel : UserControl
    {
        /// <summary>
        /// Any change to this property, including to null, reloads Materials through
        /// OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty WorkCardProperty = DependencyProperty.Register("WorkCard", typeof(WorkCard), typeof(DisassemblePanel));
        /// <summary>
        /// Reuses WaitingBox's IsWaiting definition through AddOwner instead of registering a
        /// separate property.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(DisassemblePanel));
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool), typeof(DisassemblePanel));
        /// <summary>
        /// Changing this moves the WorkCards subscription to the new unit and picks a card again.
        /// </summary>
        public static readonly DependencyProperty ProductionUnitProperty = DependencyProperty.Register("ProductionUnit", typeof(ProductionUnit), typeof(DisassemblePanel));

        /// <summary>
        /// Compared case-insensitively with each card's ProcessMethod, and also passed to the
        /// station task view as its filter.
        /// </summary>
        const string DisassembleFlag = "CL";

        /// <summary>
        /// Incremented by each LoadMaterials call; a load whose captured number no longer matches
        /// after its await has been superseded.
        /// </summary>
        private int waitingVersion;

        /// <summary>
        /// Getter-only, so bindings keep the same collection; LoadMaterials fills it, the
        /// calculator commands edit its quantities, and Finish reads it.
        /// </summary>
        public ObservableCollection<ProductionOrderOutput> Materials { get; } = new ObservableCollection<ProductionOrderOutput>();
        public DisassemblePanel()
        {
            InitializeComponent();
            // The first available station is used only if no unit has been assigned by then.
            Loaded += DisassemblePanel_Loaded;
            BusinessContent.Default.InitializationFinished += BusinessContent_InitializationFinished;
        }

        public WorkCard WorkCard
        {
            get { return (WorkCard)GetValue(WorkCardProperty); }
            set { SetValue(WorkCardProperty, value); }
        }

        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public ProductionUnit ProductionUnit
        {
            get { return (ProductionUnit)GetValue(ProductionUnitProperty); }
            set { SetValue(ProductionUnitProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == WorkCardProperty)
            {
                LoadMaterials();
            }
            else if (e.Property == ProductionUnitProperty)
            {
                // Detaching from the previous unit stops its card changes from re-picking this
                // panel's card.
                ProductionUnit oldUnit = e.OldValue as ProductionUnit;
                if (oldUnit != null)
                {
                    oldUnit.WorkCards.CollectionChanged -= WorkCards_CollectionChanged;
                }

                ProductionUnit newUnit = e.NewValue as ProductionUnit;
                if (newUnit != null)
                {
                    newUnit.WorkCards.CollectionChanged += WorkCards_CollectionChanged;
                }

                // The card is picked again right away; a null unit leaves WorkCard null, which
                // empties Materials.
                RefreshWorkCard();
            }
        }

        /// <summary>
        /// Reloads the bill of materials whenever WorkCard changes. A change that arrives while a
        /// load is still running starts a new load, and the earlier one drops its result.
        /// </summary>
        private async void LoadMaterials()
        {
            // Example: load A gets 1, the card changes and load B gets 2; when A resumes, 1
            // differs from 2, so A returns without touching Materials, and its finally leaves
            // IsWaiting to B.
            var version = ++this.waitingVersion;

            // Clears at once so rows from the previous card are not shown while the new fetch
            // runs.
            Materials.Clear();

            WorkCard workCard = WorkCard;
            if (workCard != null)
            {
                try
                {
                    IsWaiting = true;

                    // get material data
                    var materials = await BomHelper.GetMaterialsAsync(workCard.MaterialId);
                    if (version != this.waitingVersion)
                        return;
                    if (materials != null)
                    {
                        // Cleared again after the await, just before this card's rows are added.
                        Materials.Clear();
                        // Small-piece materials are left out of the list, so no quantity can be
                        // entered for them.
                        Materials.AddRange(from mt in materials
                                           where !mt.IsSmallPiece
                                           select new ProductionOrderOutput()
                                           {
                                               MaterialId = mt.MaterialId,
                                               MaterialCode = mt.MaterialCode,
                                               MaterialName = mt.MaterialName,
                                               MaterialSpecification = mt.MaterialSpec,
                                               MaterialUnitId = mt.UnitId,
                                               MaterialUnitCode = mt.UnitCode,
                                               MaterialUnitName = mt.UnitName,
                                               IsSmallPiece = mt.IsSmallPiece
                                           }
                                          );
                    }
                }
                catch (Exception ex)
                {
                    // A failed fetch shows the exception, and Materials stays empty.
                    MessageDialog.Exception(ex);
                }
                finally
                {
                    // Only the newest load turns the waiting indicator off; an older one must not
                    // hide the wait of a newer one.
                    if (version == this.waitingVersion)
                        IsWaiting = false;
                }
            }
            else
            {
                // A load for an earlier card may still run; it leaves IsWaiting to the newest call.
                IsWaiting = false;
            }
        }

        private void DisassemblePanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps a unit that was already set, for example through a binding, and only fills in
            // a default.
            if (this.ProductionUnit == null)
                this.ProductionUnit = BusinessContent.Default.ProductionStations.FirstOrDefault();
        }

        private void BusinessContent_InitializationFinished(object sender, EventArgs e)
        {
            // Runs only when no card is chosen yet. RefreshWorkCard is called explicitly because
            // assigning the same unit again raises no property change.
            if (this.WorkCard == null)
            {
                this.ProductionUnit = BusinessContent.Default.ProductionStations.FirstOrDefault();
                RefreshWorkCard();
            }
        }

        private void RefreshWorkCard()
        {
            ProductionUnit unit = this.ProductionUnit;
            if (unit != null)
            {
                // Yields null when no card matches, which empties Materials and disables Finish.
                this.WorkCard = unit.WorkCards
                                    .Where(wc => string.Equals(wc.ProcessMethod, DisassembleFlag, StringComparison.OrdinalIgnoreCase))
                                    .FirstOrDefault();
            }
            else
            {
                this.WorkCard = null;
            }
        }

        private void WorkCards_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset in the unit's cards picks the card again; if the same card
            // is picked, WPF sees no value change and does not reload.
            RefreshWorkCard();
        }

        #region commands handlers

        private void Finish_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Finish is enabled only for a card that is currently in production.
            e.CanExecute = this.WorkCard != null && this.WorkCard.Status == WorkCardStatus.InProduction;
        }

        private void Finish_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WorkCard workCard = this.WorkCard;
            if (workCard != null)
            {
                // Reports against BusinessContent's ProductionLine rather than this panel's
                // ProductionUnit, and does nothing when that line is null.
                ProductionUnit productionUnit = BusinessContent.Default.ProductionLine;
                if (productionUnit != null)
                {
                    // The status is checked again because it may have changed since the command's
                    // CanExecute ran.
                    if (workCard.Status == WorkCardStatus.InProduction)
                    {
                        MessageDialog.ConfirmToDo("Are you sure you want to finish this disassembling task?", () =>
                        {
                            // The card and unit captured at the time of the click are used, even
                            // if the panel's properties change before the user confirms.
                            Finish(workCard, productionUnit);
                        });
                    }
                    else
                    {
                        MessageDialog.Error("This operation is not supported by the current status.");
                    }
                }
            }
        }

        private async void Finish(WorkCard workCard, ProductionUnit productionUnit)
        {
            try
            {
                // Only rows with a positive quantity are sent; for rows holding 2, 0 and 1.5, two
                // entries are reported.
                var quantities = (from output in this.Materials
                                  where output.Quantity > 0
                                  select new MaterialQuantity()
                                  {
                                      MaterialId = output.MaterialId,
                                      Quantity = output.Quantity
                                  }).ToList();

                // If the helper returns false, the status stays unchanged and no message is shown.
                if (await WorkReportHelper.ReportDisassemblyAsync(workCard.ProductionOrderId, productionUnit.Id, quantities))
                {
                    workCard.Status = WorkCardStatus.Finished;
                    // Makes WPF re-query CanExecute now, so Finish disables itself once the status
                    // is Finished.
                    CommandManager.InvalidateRequerySuggested();

                    MessageHost.Default.AddMessage(MessageLevel.Information, workCard.Number, "The disassembly is complete.", MessageBehaviour.Toast);
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(ex);
            }
        }

        private void CalculatorSubtract_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ProductionOrderOutput output = e.Parameter as ProductionOrderOutput;
            if(output != null )
            { 
                if(this.WorkCard?.Status == WorkCardStatus.InProduction)
                {
                    // Clamped at zero: a quantity of 0.5 becomes 0 rather than -0.5.
                    output.Quantity = Math.Max(0.0, output.Quantity - 1);
                }
            }
        }

        private void CalculatorAddition_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ProductionOrderOutput output = e.Parameter as ProductionOrderOutput;
            if (output != null)
            {
                if (this.WorkCard?.Status == WorkCardStatus.InProduction)
                {
                    // No upper bound is applied when adding.
                    output.Quantity += 1;
                }
            }
        }

        private void ToggleKeyboard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ProductionOrderOutput output = e.Parameter as ProductionOrderOutput;
            if (output != null)
            {
                if (this.WorkCard?.Status == WorkCardStatus.InProduction)
                { 
                    // The dialog starts from the current quantity and rejects negative entries.
                    NumericKeyboardDialog dialog = new NumericKeyboardDialog()
                    {
                        Owner = Window.GetWindow(this),
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Title = output.MaterialCode,
                        Message = string.Format("{0}\n{1}", output.MaterialName, output.MaterialSpecification),
                        Value = output.Quantity,
                        ValueValidation = (value) => { return value >= 0; },
                        ShowInTaskbar = false,
                    };

                    // Only a positive value is written back; a confirmed 0 leaves the current
                    // quantity as it was.
                    if(dialog.ShowDialog() == true && dialog.Value > 0)
                    {
                        output.Quantity = dialog.Value;
                    }
                }
            }
        }
        private void StationTasks_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the task list for the production line, filtered to disassembly tasks by the
            // same flag used to pick the card.
            StationTasksView view = new StationTasksView()
            {
                SelectedProductionUnit = BusinessContent.Default.ProductionLine,
                ProcessMethod = DisassembleFlag,
            };
            AppStatus.Default.ShowPopup(view);
        }
        #endregion
    }
}

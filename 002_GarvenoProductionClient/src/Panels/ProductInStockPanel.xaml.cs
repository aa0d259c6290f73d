/*
 * Lists the boxes of the current production line that are waiting to be put in stock. The user
 * selects boxes, submits them as a stock in, and prints box tags and QC tags. RefreshData reloads
 * MaterialBoxes on load, on the refresh command and after a successful submit, keeping earlier
 * selections by box Id. It hooks each box's PropertyChanged so SelectedCount follows every
 * selection change. Printing a single box takes two Print commands: the first stores the box and
 * shows print options, and the second picks the tag kind.
 */
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Garveno.ProductionClient.Panels
{
    /// <summary>
    /// Interaction logic for ProductInStockPanel.xaml
    /// </summary>
    public partial class ProductInStockPanel
    {
        #region Properties

        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(ProductInStockPanel));
        /// <summary>
        /// Blocks a second submit while one is running, both in SubmitInStock and through
        /// Submit_CanExecute.
        /// </summary>
        public static readonly DependencyProperty IsSubmittingProperty = DependencyProperty.Register(nameof(IsSubmitting), typeof(bool), typeof(ProductInStockPanel));
        public static readonly DependencyProperty SelectedCountProperty = DependencyProperty.Register(nameof(SelectedCount), typeof(int), typeof(ProductInStockPanel));
        public static readonly DependencyProperty ShowPrintOptionsProperty = DependencyProperty.Register(nameof(ShowPrintOptions), typeof(bool), typeof(ProductInStockPanel));

        /// <summary>
        /// RefreshData refills this same instance with Clear and Add. The property raises no change
        /// notification, so replacing the collection would not reach bindings.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<MaterialBox> MaterialBoxes
        {
            get;
            private set;
        } = new System.Collections.ObjectModel.ObservableCollection<MaterialBox>();

        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        public bool IsSubmitting
        {
            get { return (bool)GetValue(IsSubmittingProperty); }
            set { SetValue(IsSubmittingProperty, value); }
        }

        public int SelectedCount
        {
            get { return (int)GetValue(SelectedCountProperty); }
            set { SetValue(SelectedCountProperty, value); }
        }

        public bool ShowPrintOptions
        {
            get { return (bool)GetValue(ShowPrintOptionsProperty); }
            set { SetValue(ShowPrintOptionsProperty, value); }
        }

        #endregion Properties

        public ProductInStockPanel()
        {
            InitializeComponent();

            this.Loaded += ProductInStockPanel_Loaded;
        }

        #region Events

        private void ProductInStockPanel_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RefreshData();
        }

        private void Submit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsSubmitting;
        }

        private void Submit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The selection is captured before the confirmation, and the callback submits exactly
            // this list.
            var selectedBoxes = MaterialBoxes.Where(mb => mb.IsSelected).ToList();
            if (selectedBoxes.Any())
            {
                Client.MessageDialog.ConfirmToDo("Are you sure you want to put the selected box in stock?", () => 
                { 
                    SubmitInStock(selectedBoxes); 
                });
            }
            else
            {
                Client.MessageDialog.Error("Please select the box to be stored.");
            }
        }

        #endregion Events

        #region Methods

        private async void RefreshData()
        {
            // A refresh requested while another runs is dropped, not queued. This includes the
            // reload that SubmitInStock starts.
            if (IsWaiting)
                return;

            try
            {
                this.IsWaiting = true;
                var boxes = await Remote.ProductionUnitHelper.GetBoxesToInStockAsync(BusinessContent.Default.ProductionLine.Id);

                if (boxes != null)
                {
                    // Selected Ids are gathered before Clear so the selection survives a reload; a
                    // box that no longer comes back simply drops out.
                    var selectedIds = MaterialBoxes.Where(mb => mb.IsSelected).Select(mb => mb.Id).ToList();

                    MaterialBoxes.Clear();

                    foreach (var mb in boxes)
                    {
                        // IsSelected is set before the handler is attached, so no per-box recount
                        // happens; the single summary call after the loop covers them all.
                        mb.IsSelected = selectedIds.Contains(mb.Id);
                        mb.PropertyChanged += Box_PropertyChanged;

                        MaterialBoxes.Add(mb);
                    }

                    // Example: 3 previously selected boxes come back among 5, so SelectedCount
                    // becomes 3.
                    RefreshSelectionSummary();
                }
            }
            catch (Exception ex)
            {
                Client.MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Reset even on failure so later refreshes are not blocked by the guard above.
                this.IsWaiting = false;
            }
        }

        private void Box_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is MaterialBox box && e.PropertyName == nameof(box.IsSelected))
            {
                RefreshSelectionSummary();
            }
        }

        private void RefreshSelectionSummary()
        {
            SelectedCount = MaterialBoxes.Count(bx => bx.IsSelected);
        }

        private async void SubmitInStock(List<MaterialBox> boxes)
        {
            // An empty list or a running submit returns without calling the server.
            if (!boxes.Any() || this.IsSubmitting)
                return;

            try
            {
                this.IsSubmitting = true;
                var boxIds = boxes.Select(bx => bx.Id).ToList();
                var stockIn = await Remote.ProductionHelper.ProductInStockAsync(BusinessContent.Default.ProductionLine.Id, boxIds);

                if (stockIn != null)
                {
                    // Prints the stock in form by its number, then starts a reload. RefreshData is
                    // not awaited, so the toast is posted before the list refreshes.
                    PrintHelper.Default.Print("ProductStockIn", stockIn.Number);
                    RefreshData();
                    MessageHost.Default.AddMessage(MessageLevel.Information, "The stock in has been created.", stockIn.Number, MessageBehaviour.Toast);
                }
            }
            catch (Exception ex)
            {
                Client.MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Reset even on failure so Submit_CanExecute enables the command again.
                this.IsSubmitting = false;
            }
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // SelectedCount is not set here; it follows through Box_PropertyChanged as each box
            // reports its change.
            foreach (var box in MaterialBoxes)
            {
                box.IsSelected = true;
            }
        }

        private void InverseSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var box in MaterialBoxes)
            {
                box.IsSelected = !box.IsSelected;
            }
        }

        #endregion Methods

        /// <summary>
        /// Set by the first Print step and never cleared, so a later option command prints this box
        /// again.
        /// </summary>
        private MaterialBox printingBox;

        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A box parameter only remembers the box and shows the options; nothing is printed
            // yet.
            if (e.Parameter is MaterialBox box)
            {
                printingBox = box;
                ShowPrintOptions = true;
            }
            else if (e.Parameter is string option)
            {
                // Options are matched case-insensitively against MaterialsListCommand names.
                // "BoxTags" and "QcTags" print printingBox, while the "-Selection" forms print
                // every selected box.
                if (option.Equals(nameof(MaterialsListCommand.BoxTags), StringComparison.OrdinalIgnoreCase))
                {
                    if (printingBox != null)
                    {
                        PrintHelper.Default.Print("BoxTag", printingBox.Code,printingBox.Id);
                        ShowPrintOptions = false;
                    }
                }
                else if (option.Equals(nameof(MaterialsListCommand.QcTags), StringComparison.OrdinalIgnoreCase))
                {
                    if ( printingBox != null)
                    {
                        // QC tags go through PrintQuery with a query string; for example, box Id
                        // 42 gives "boxIds=42&exportpdf=true".
                        PrintHelper.Default.PrintQuery("QCTag", printingBox.Code, $"boxIds={printingBox.Id}&exportpdf=true");
                        ShowPrintOptions = false;
                    }
                }
                else if (option.Equals($"{nameof(MaterialsListCommand.BoxTags)}-Selection", StringComparison.OrdinalIgnoreCase))
                {
                    var boxIds = MaterialBoxes.Where(bx => bx.IsSelected).Select(bx => bx.Id).ToList();
                    // With no selection nothing prints and no message appears, unlike Submit.
                    if (boxIds.Any())
                    {
                        var boxCodes = Client.StringHelper.JoinArray(MaterialBoxes.Where(bx => bx.IsSelected).Select(bx => bx.Code));
                        Client.MessageDialog.ConfirmToDo("Are you sure you want to print the selected box?", () =>
                        {
                            PrintHelper.Default.Print("BoxTag", boxCodes, boxIds);
                        });
                    }
                }
                else if (option.Equals($"{nameof(MaterialsListCommand.QcTags)}-Selection", StringComparison.OrdinalIgnoreCase))
                {
                    var boxIds = MaterialBoxes.Where(bx => bx.IsSelected).Select(bx => bx.Id).ToList();
                    if (boxIds.Any())
                    {
                        var boxCodes = Client.StringHelper.JoinArray(MaterialBoxes.Where(bx => bx.IsSelected).Select(bx => bx.Code));
                        Client.MessageDialog.ConfirmToDo("Are you sure you want to print the selected box?", () =>
                        {
                            // All selected Ids are joined by JoinArray into one boxIds value of
                            // the query string.
                            PrintHelper.Default.PrintQuery("QCTag", boxCodes, $"boxIds={Client.StringHelper.JoinArray(boxIds)}&exportpdf=true");
                        });
                    }
                }

            }
        }

        private void ShowDetails_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is MaterialBox box)
            {
                // Opens the box contents as a popup through AppStatus instead of a dialog window.
                AppStatus.Default.ShowPopup(new BusinessComponents.ProductsInBoxView { Box = box });
            }
        }
    }
}

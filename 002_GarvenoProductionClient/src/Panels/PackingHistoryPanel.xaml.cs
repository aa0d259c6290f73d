/*
 * Shows the production line's packing history as a paged list of pallets, plus the boxes of
 * whichever pallet is selected. Pallet pages come from ProductionUnitHelper.GetPackingHistoryAsync
 * through the refresh and go-to-page commands. Selecting a pallet loads its boxes into
 * PalletBoxes. A version counter discards box responses that arrive after a newer selection. The
 * print command confirms, then prints either a pallet tag or a box tag depending on the parameter
 * type.
 */
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using Garveno.Client;
using Garveno.Client.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient.Panels
{
    /// <summary>
    /// PackingHistoryPanel.xaml 的交互逻辑
    /// </summary>
    public partial class PackingHistoryPanel : UserControl
    {
        public static readonly DependencyProperty SelectedPalletProperty = DependencyProperty.Register(nameof(SelectedPallet), typeof(Pallet), typeof(PackingHistoryPanel));
        public static readonly DependencyProperty IsRefreshingProperty = DependencyProperty.Register(nameof(IsRefreshing), typeof(bool), typeof(PackingHistoryPanel));
        public static readonly DependencyProperty IsLoadingBoxesProperty = DependencyProperty.Register(nameof(IsLoadingBoxes), typeof(bool), typeof(PackingHistoryPanel));
        
        /// <summary>
        /// The 7 is the page size sent to the server with every page request.
        /// </summary>
        public PageCollection<Pallet> Pallets { get; private set; } = new PageCollection<Pallet>(7);

        public ObservableCollection<MaterialBox> PalletBoxes { get; private set; } = new ObservableCollection<MaterialBox>();

        /// <summary>
        /// Incremented once per box load, so only the most recent request may fill PalletBoxes or
        /// clear IsLoadingBoxes.
        /// </summary>
        private int loadingBoxesVersion;

        public PackingHistoryPanel()
        {
            InitializeComponent();
            this.Loaded += PackingHistoryPanel_Loaded;
        }

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public bool IsLoadingBoxes
        {
            get { return (bool)GetValue(IsLoadingBoxesProperty); }
            set { SetValue(IsLoadingBoxesProperty, value); }
        }

        public Pallet SelectedPallet
        {
            get => (Pallet)GetValue(SelectedPalletProperty);
            set => SetValue(SelectedPalletProperty, value);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedPalletProperty)
            {
                LoadBoxes(SelectedPallet);
            }
        }

        private void PackingHistoryPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the panel is re-added to the visual tree, so the first
            // page is only fetched while the list is still empty.
            if (!Pallets.Any())
            {
                RefreshPallets(0);
            }
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RefreshPallets(Pallets.PageIndex);
        }

        private async void RefreshPallets(int pageIndex)
        {
            // A refresh or page change issued while one is running is ignored rather than queued.
            if (IsRefreshing)
                return;

            try
            {
                this.IsRefreshing = true;

                var page = await ProductionUnitHelper.GetPackingHistoryAsync(BusinessContent.Default.ProductionLine.Id, null, Pallets.PageSize, pageIndex);
                // A null page leaves the previously shown pallets unchanged.
                if (page != null)
                    Pallets.Assign(page);
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                this.IsRefreshing = false;
            }
        }

        private void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsRefreshing;
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is PaginationParameter pp)
            {
                RefreshPallets(pp.PageIndex);
            }
        }

        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is Pallet p)
            {
                // Pallets with Id 0 or below are not printed and no confirmation is shown.
                if (p.Id > 0)
                {
                    MessageDialog.ConfirmToDo("Are you sure you want to print tags?", () => PrintHelper.Default.PrintPallet(new[] { p }), p.Code);
                }
            }
            else if (e.Parameter is MaterialBox mb)
            {
                MessageDialog.ConfirmToDo("Are you sure you want to print this box?", () =>
                {
                    PrintHelper.Default.Print("BoxTag", mb.Code, new[] { mb.Id });
                }, mb.Code);
            }
        }

        private async void LoadBoxes(Pallet pallet)
        {
            // Clearing the selection leaves the previous pallet's boxes on screen.
            if (pallet == null)
                return;

            // If pallet A is selected (version 1) and then pallet B (version 2) before A's boxes
            // return, A's response sees 1 != 2 and is dropped.
            var version = ++loadingBoxesVersion;

            try
            {
                this.IsLoadingBoxes = true;

                var boxes = await ProductionUnitHelper.GetPalletBoxesAsync(pallet.Id);
                if (version != loadingBoxesVersion)
                    return;
                PalletBoxes.Clear();
                PalletBoxes.AddRange(boxes);
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // An older request that finishes late must not hide the loading indicator of the
                // newer one still in flight.
                if (version == loadingBoxesVersion)
                    IsLoadingBoxes = false;
            }
        }
    }
}

/*
 * Shows the completion status of the products on the current work card and lets the user filter
 * them by finished state. Setting WorkCard starts an asynchronous load that fills Products and
 * FinishedCount. Changing SelectedStatus saves the choice to Settings and refreshes
 * FilteredProducts, a view over Products that uses ProductFilterPredicate. The waitingVersion
 * counter links LoadProducts to the IsWaiting flag, so only the newest load can publish results or
 * clear the busy state.
 */
namespace Garveno.ProductionClient.BusinessComponents
{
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

    /// <summary>
    /// Interaction logic for StationProductCompletionsView.xaml
    /// </summary>
    public partial class StationProductCompletionsView : UserControl
    {
        public static readonly DependencyProperty ProductionUnitProperty = DependencyProperty.Register("ProductionUnit", typeof(ProductionUnit), typeof(StationProductCompletionsView));
        public static readonly DependencyProperty SelectedStatusProperty = DependencyProperty.Register("SelectedStatus", typeof(OptionItem), typeof(StationProductCompletionsView));
        public static readonly DependencyProperty WorkCardProperty = DependencyProperty.Register("WorkCard", typeof(WorkCard), typeof(StationProductCompletionsView));
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(StationProductCompletionsView));
        public static readonly DependencyProperty FinishedCountProperty = DependencyProperty.Register("FinishedCount", typeof(int), typeof(StationProductCompletionsView));

        /// <summary>
        /// Raised once per LoadProducts call; each call keeps its own copy to tell whether it is
        /// still the newest load.
        /// </summary>
        private int waitingVersion;

        /// <summary>
        /// The filter compares these three instances by reference, so another OptionItem with the
        /// same value would not match.
        /// </summary>
        private readonly OptionItem AllProducts = new OptionItem("All", "All");
        private readonly OptionItem FinishedProducts = new OptionItem("Finished", "Finished");
        private readonly OptionItem UnfinishedProducts = new OptionItem("Unfinished", "Unfinished");

        public StationProductCompletionsView()
        {
            this.InitializeComponent();
            // Products is set by its initializer before the constructor body runs, so the view
            // wraps a non-null collection.
            this.FilteredProducts = CollectionViewSource.GetDefaultView(this.Products);
            this.FilteredProducts.Filter = new Predicate<object>(this.ProductFilterPredicate);
            this.StatusList = new List<OptionItem>
            {
                this.AllProducts,
                this.FinishedProducts,
                this.UnfinishedProducts,
            };

            // Assigning SelectedStatus raises OnPropertyChanged, which calls
            // FilteredProducts.Refresh, so the view must be built before this line. A saved value
            // is matched ignoring case; if nothing matches, the first entry, All, is used.
            this.SelectedStatus = this.StatusList.FirstOrDefault(
                s => s.EqualsValue(Settings.Default.Get("ProductCompletions_Status", null), StringComparer.OrdinalIgnoreCase))
                ?? this.StatusList.FirstOrDefault();
        }

        /// <summary>
        /// 取得或設定產線。
        /// </summary>
        public ProductionUnit ProductionUnit
        {
            get { return (ProductionUnit)this.GetValue(ProductionUnitProperty); }
            set { this.SetValue(ProductionUnitProperty, value); }
        }

        public OptionItem SelectedStatus
        {
            get { return (OptionItem)this.GetValue(SelectedStatusProperty); }
            set { this.SetValue(SelectedStatusProperty, value); }
        }

        public WorkCard WorkCard
        {
            get { return (WorkCard)this.GetValue(WorkCardProperty); }
            set { this.SetValue(WorkCardProperty, value); }
        }

        public ObservableCollection<ProductProcedureStatus> Products { get; private set; } = new ObservableCollection<ProductProcedureStatus>();

        public bool IsWaiting
        {
            get { return (bool)this.GetValue(IsWaitingProperty); }
            set { this.SetValue(IsWaitingProperty, value); }
        }

        public int FinishedCount
        {
            get { return (int)this.GetValue(FinishedCountProperty); }
            set { this.SetValue(FinishedCountProperty, value); }
        }

        public List<OptionItem> StatusList { get; private set; }

        public ICollectionView FilteredProducts { get; }

        private bool ProductFilterPredicate(object obj)
        {
            // Any object other than a ProductProcedureStatus, a null selection, or the All item
            // lets every product through.
            if (obj is ProductProcedureStatus status && this.SelectedStatus is OptionItem filterItem)
            {
                if (object.ReferenceEquals(filterItem, this.FinishedProducts))
                {
                    return status.IsFinished;
                }

                if (object.ReferenceEquals(filterItem, this.UnfinishedProducts))
                {
                    return !status.IsFinished;
                }
            }

            return true;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Setting WorkCard to null still calls LoadProducts; that load changes nothing but the
            // busy flag.
            if (e.Property == WorkCardProperty)
            {
                this.LoadProducts();
            }
            else if (e.Property == SelectedStatusProperty)
            {
                // The setting is written on every change, including the first assignment in the
                // constructor.
                Settings.Default.Set("ProductCompletions_Status", this.SelectedStatus?.Value);
                this.FilteredProducts.Refresh();
            }
        }

        /// <summary>
        /// A call made while a load runs supersedes it, so a work card changed mid-load is
        /// fetched at once and the older result is discarded.
        /// </summary>
        private async void LoadProducts()
        {
            // Example: call A gets version 1 and call B gets 2 while A is still awaiting. When A
            // resumes, 1 ≠ 2, so A returns without touching Products and leaves IsWaiting for B to
            // clear.
            var version = ++this.waitingVersion;

            try
            {
                this.IsWaiting = true;
                if (this.WorkCard is WorkCard workCard)
                {
                    var products = await ProductionOrderHelper.GetProductProcedureStatusAsync(workCard.ProductionOrderId, workCard.ProcedureId);
                    if (version != this.waitingVersion) return;
                    // A null result keeps the previous list and FinishedCount.
                    if (products != null)
                    {
                        this.Products.Clear();
                        this.Products.AddRange(products);

                        // Counted over the whole result, not the filtered view, so the total does
                        // not change when the filter changes.
                        this.FinishedCount = products.Count(pt => pt.IsFinished);
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch does not check the version, so an error from a superseded load is
                // still shown.
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Only the newest load clears IsWaiting, so a stale load cannot hide the busy
                // state of the load still running.
                if (version == this.waitingVersion) this.IsWaiting = false;
            }
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Reloads the current WorkCard without changing it.
            this.LoadProducts();
        }

        private void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Blocked while loading.
            e.CanExecute = this.IsLoaded && !this.IsWaiting;
        }
    }
}

/*
 * Lists the current materials of a production unit's work cards, with filters for online boxes,
 * insufficient materials and public claims. RefreshData collects the work card Ids and fetches
 * their materials. It computes each material's demand from its card's unfinished quantity and
 * keeps expanded materials expanded. The two on/off filters are loaded from client settings in the
 * constructor, saved back when they change, and cause a reload once the control is loaded. A
 * version counter lets a newer RefreshData call supersede an older one, and only the newest call
 * clears IsWaiting; command handlers expand or collapse every row, reload, and print one box tag
 * after confirmation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using Garveno.Client;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// Interaction logic for StationMaterialsView.xaml
    /// </summary>
    public partial class StationMaterialsView
    {
        /// <summary>
        /// Set after the first Loaded, so later Loaded events neither reload data nor re-read the
        /// print setting.
        /// </summary>
        private bool IsInited = false;
        /// <summary>
        /// Incremented by every RefreshData call; a call whose captured value no longer matches has
        /// been superseded and discards its result.
        /// </summary>
        private int waitingVersion;
        public ObservableCollection<WorkCardMaterial> Materials { get; } = new ObservableCollection<WorkCardMaterial>();


        public StationMaterialsView()
        {
            InitializeComponent();
            this.Loaded += StationMaterialsView_Loaded;

            // When a saved value differs from the default false, the assignment runs
            // OnPropertyChanged, which writes it back to settings; IsLoaded is still false here,
            // so no reload starts.
            this.OnlyOnlineBoxes = Garveno.Client.Settings.Default.GetBoolDefault("WorkStationMaterials_OnlyOnlineBoxes");
            this.OnlyInsufficientMaterials = Garveno.Client.Settings.Default.GetBoolDefault("WorkStationMaterials_OnlyInsufficientMaterials");
        }


        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(StationMaterialsView));
        public static readonly DependencyProperty ProductionUnitProperty = DependencyProperty.Register("ProductionUnit", typeof(ProductionUnit), typeof(StationMaterialsView));
        public static readonly DependencyProperty OnlyOnlineBoxesProperty = DependencyProperty.Register("OnlyOnlineBoxes", typeof(bool), typeof(StationMaterialsView));
        public static readonly DependencyProperty OnlyInsufficientMaterialsProperty = DependencyProperty.Register("OnlyInsufficientMaterials", typeof(bool), typeof(StationMaterialsView));

        public static readonly DependencyProperty AllowPrintBoxTagsProperty = DependencyProperty.Register("AllowPrintBoxTags", typeof(bool), typeof(StationMaterialsView), new PropertyMetadata(true));

        /// <summary>
        /// Passed straight to the material query; unlike the two filters above, changing it neither
        /// saves a setting nor reloads.
        /// </summary>
        public static readonly DependencyProperty WithPublicMaterialClaimsProperty = DependencyProperty.Register("WithPublicMaterialClaims", typeof(bool), typeof(StationMaterialsView), new PropertyMetadata(false));
        


        public ProductionUnit ProductionUnit { get { return (ProductionUnit)GetValue(ProductionUnitProperty); } set { SetValue(ProductionUnitProperty, value); } }
        public bool IsWaiting { get { return (bool)GetValue(IsWaitingProperty); } set { SetValue(IsWaitingProperty, value); } }
        public bool OnlyOnlineBoxes { get { return (bool)GetValue(OnlyOnlineBoxesProperty); } set { SetValue(OnlyOnlineBoxesProperty, value); } }
        public bool OnlyInsufficientMaterials { get { return (bool)GetValue(OnlyInsufficientMaterialsProperty); } set { SetValue(OnlyInsufficientMaterialsProperty, value); } }
        public bool AllowPrintBoxTags { get { return (bool)GetValue(AllowPrintBoxTagsProperty); } set { SetValue(AllowPrintBoxTagsProperty, value); } }
        public bool WithPublicMaterialClaims { get { return (bool)GetValue(WithPublicMaterialClaimsProperty); } set { SetValue(WithPublicMaterialClaimsProperty, value); } }

        private async void StationMaterialsView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsInited)
            {
                // RefreshData is async void, so the settings read below starts without waiting for
                // the material load to finish.
                RefreshData();

                AllowPrintBoxTags =  await SystemSettingsHelper.GetBoolAsync("ProductionClient.AllowPrintBoxTags", true);
                IsInited = true;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Each filter change is saved at once, but a reload follows only after the control is
            // loaded, so values set during construction do not cause an early fetch.
            if (e.Property == OnlyOnlineBoxesProperty)
            {
                Garveno.Client.Settings.Default.Set("WorkStationMaterials_OnlyOnlineBoxes", this.OnlyOnlineBoxes);
                if (this.IsLoaded)
                {
                    RefreshData();
                }
            }
            else  if (e.Property == OnlyInsufficientMaterialsProperty)
            {
                Garveno.Client.Settings.Default.Set("WorkStationMaterials_OnlyInsufficientMaterials", this.OnlyInsufficientMaterials);
                if (this.IsLoaded)
                {
                    RefreshData();
                }
            }
        }

        private async void RefreshData()
        {
            // A request made while a load is running, including one from a filter change,
            // supersedes it, so the list never shows results for the old filter.
            var version = ++this.waitingVersion;

            try
            {
                IsWaiting = true;

                // Records which materials were open before the list is cleared; grouping by
                // MaterialId merges duplicates, because several work cards can list the same
                // material and ToDictionary would throw on a repeated key.
                var expandMaterialIds = this.Materials.Where(m => m.IsExpanded)
                                                      .GroupBy(m => m.MaterialId)
                                                      .ToDictionary(g => g.Key, g => true);

                // Called on every refresh, whether or not the unit has any work cards.
                BusinessContent.Default.RefreshStationMaterialsSummary(this.ProductionUnit);

                var wcIds = this.ProductionUnit?.WorkCards?.Select((wc) => wc.Id).ToArray();
                if (wcIds != null && wcIds.Any())
                {
                    var materials = await WorkCardMaterialHelper.GetCurrentMaterialsAsync(wcIds, this.OnlyOnlineBoxes, this.OnlyInsufficientMaterials, false, this.WithPublicMaterialClaims);
                    // Checked right after the await, the only point where a newer call can have
                    // started; a stale result is dropped before it touches Materials.
                    if (version != this.waitingVersion) return;

                    // Cleared before the null check, so a null response leaves an empty list.
                    this.Materials.Clear();
                    if (materials != null)
                    {
                        foreach (var material in materials)
                        {
                            // Demand is the matching work card's UnfinishedQuantity times
                            // UnitQuantity; e.g. 40 unfinished × 2 per unit = 80, and a material
                            // whose work card is not found gets 0.
                            material.DemandQuantity = ((this.ProductionUnit?.WorkCards?.FirstOrDefault(wc => wc.Id == material.WorkCardId)?.UnfinishedQuantity ?? 0) * material.UnitQuantity);
                            // Expansion is restored by MaterialId, so if any row of a material was
                            // open, all of that material's rows reopen together.
                            material.IsExpanded = expandMaterialIds.ContainsKey(material.MaterialId);

                            this.Materials.Add(material);
                        }
                    }
                }
                else
                {
                    // With no ProductionUnit or no work cards, the list is emptied without a
                    // server call.
                    this.Materials.Clear();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // A superseded call leaves IsWaiting alone, so the waiting state lasts until the
                // newest call ends.
                if (version == this.waitingVersion) IsWaiting = false;
            }
        }

        private void ExpandAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var m in this.Materials)
            {
                m.IsExpanded = true;
            }
        }

        private void CollapseAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var m in this.Materials)
            {
                m.IsExpanded = false;
            }
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RefreshData();
        }

        /// <summary>
        /// Disables Refresh while a load runs.
        /// </summary>
        private void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // IsWaiting stays true until the newest RefreshData ends, so this also covers loads
            // started by filter changes.
            e.CanExecute = !this.IsWaiting;
        }

        private void PrintBoxTags_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Here the parameter must be a WorkCardMaterialBox; any other parameter is ignored.
            if (e.Parameter is not WorkCardMaterialBox box)
            {
                return;
            }

            if (!this.AllowPrintBoxTags)
            {
                MessageDialog.Error("This feature is disabled.");
                return;
            }

            // Print runs only after confirmation, with the BoxTag name, the box code and a
            // one-element Id array.
            MessageDialog.ConfirmToDo("Are you sure you want to print this box?", () =>
            {
                Garveno.ProductionClient.PrintHelper.Default.Print(
                    "BoxTag",
                    box.MaterialBoxCode,
                    new[] { box.MaterialBoxId }
                );

            }, box.MaterialBoxCode, false);
        }
    }
}

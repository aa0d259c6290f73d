/*
 * Shows the public material claim boxes of one production unit, grouped by material. RefreshAsync
 * fetches the boxes for the ProductionUnit's Id. It builds one MaterialClaimBoxGroup per distinct
 * MaterialId through the private comparer, then gives each group the boxes that carry its
 * MaterialId. The Loaded handler starts the first fetch and reads the system setting that gates
 * PrintBoxTags_Executed, while command handlers reload, print one box tag after confirmation, or
 * expand and collapse every group. IsWaiting is the one shared flag, and it stops a second refresh
 * from starting while one is in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// Interaction logic for PublicMaterialClaimMaterialsView.xaml
    /// </summary>
    public partial class PublicMaterialClaimMaterialsView
    {
        /// <summary>
        /// Bound list of groups; each successful refresh replaces every group object, so IsExpanded
        /// state does not survive a reload.
        /// </summary>
        public ObservableCollection<MaterialClaimBoxGroup> Materials { get; } = new ObservableCollection<MaterialClaimBoxGroup>();

        public PublicMaterialClaimMaterialsView()
        {
            InitializeComponent();

            this.Loaded += PublicMaterialClaimMaterialsView_Loaded;
        }

        /// <summary>
        /// Reuses WaitingBox's IsWaiting property instead of registering a new one; RefreshAsync
        /// also reads it as a guard against overlapping loads.
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(PublicMaterialClaimMaterialsView));
        public bool IsWaiting { get { return (bool)GetValue(IsWaitingProperty); } set { SetValue(IsWaitingProperty, value); } }

        public static readonly DependencyProperty ProductionUnitProperty = DependencyProperty.Register("ProductionUnit", typeof(ProductionUnit), typeof(PublicMaterialClaimMaterialsView));
        public ProductionUnit ProductionUnit { get { return (ProductionUnit)GetValue(ProductionUnitProperty); } set { SetValue(ProductionUnitProperty, value); } }


        /// <summary>
        /// Starts as true and is overwritten on each Loaded with the
        /// ProductionClient.AllowPrintBoxTags system setting, which itself falls back to true.
        /// </summary>
        public static readonly DependencyProperty AllowPrintBoxTagsProperty = DependencyProperty.Register("AllowPrintBoxTags", typeof(bool), typeof(PublicMaterialClaimMaterialsView), new PropertyMetadata(true));
        public bool AllowPrintBoxTags { get { return (bool)GetValue(AllowPrintBoxTagsProperty); } set { SetValue(AllowPrintBoxTagsProperty, value); } }



        private async void PublicMaterialClaimMaterialsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is shown again; only an empty list triggers a
            // fetch, so existing data is kept, while the setting below is re-read every time.
            if (!Materials.Any())
            {
                Refresh();
            }

            AllowPrintBoxTags = await SystemSettingsHelper.GetBoolAsync("ProductionClient.AllowPrintBoxTags", true);
        }

        /// <summary>
        /// Entry point for event handlers: any exception escaping RefreshAsync is shown in a dialog
        /// instead of being lost in an async void method.
        /// </summary>
        public async void Refresh()
        {
            try
            {
                await RefreshAsync();
            }
            catch (Exception ex)
            {
                Garveno.Client.MessageDialog.Exception(ex);
            }
        }

        public async Task RefreshAsync()
        {
            // A call made while a refresh is running returns at once; it is not queued.
            if (IsWaiting)
            {
                return;
            }

            try
            {
                IsWaiting = true;

                var station = this.ProductionUnit;
                // Returning inside the try still runs the finally block, so IsWaiting is reset.
                if(station == null)
                {
                    return;
                }

                List<MaterialClaimBox>? data = await ProductionUnitMaterialHelper.GetPublicMaterialClaimBoxesAsync(station.Id);
                // A null result leaves the current list untouched instead of clearing it.
                if (data == null)
                {
                    return;
                }

                Materials.Clear();
                // Distinct keeps the first box seen for each MaterialId, so that box's code and
                // name label the group; e.g. boxes with MaterialId 5, 5, 7 yield two groups, 5 and
                // 7.
                Materials.AddRange(data.Select(bx => new MaterialClaimBoxGroup() 
                {
                     MaterialId = bx.MaterialId,
                     MaterialCode = bx.MaterialCode,
                     MaterialName = bx.MaterialName
                })
                    .Distinct(new MaterialClaimBoxGroupEqualityComparer()));
                foreach (var material in Materials)
                {
                    // In that example group 5 gets both of its boxes, in the order the server
                    // returned them.
                    material.Boxes = data.Where(bx => bx.MaterialId == material.MaterialId).ToList();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                IsWaiting = false;
            }
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Refresh();
        }

        private void PrintBoxTags_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is not MaterialClaimBox box)
            {
                return;
            }

            if (!AllowPrintBoxTags)
            {
                MessageDialog.Error("This feature is disabled.");
                return;
            }

            // Printing happens only if the user confirms; Print gets the BoxTag name, the box code
            // and a one-element Id array.
            MessageDialog.ConfirmToDo("Are you sure you want to print this box?", () =>
            {
                PrintHelper.Default.Print(
                    "BoxTag",
                    box.MaterialBoxCode,
                    new[] { box.MaterialBoxId }
                );

            }, box.MaterialBoxCode, false);
        }

        private void ExpandAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var group in this.Materials)
            {
                group.IsExpanded = true;
            }
        }

        private void CollapseAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var group in this.Materials)
            {
                group.IsExpanded = false;
            }
        }


        public class MaterialClaimBoxGroup : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler? PropertyChanged;
            public int MaterialId { get; set; }
            public string MaterialCode { get; set; }
            public string MaterialName { get; set; }
            private bool _IsExpanded;
            public bool IsExpanded
            {
                get { return _IsExpanded; }
                set
                {
                    if (_IsExpanded != value)
                    {
                        _IsExpanded = value;
                        OnPropertyChanged(nameof(IsExpanded));
                    }
                }
            }
            public List<MaterialClaimBox> Boxes { get; set; }
            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Groups count as equal when their MaterialId matches, whatever their code and name;
        /// GetHashCode uses the same key, so the hashing inside Distinct agrees with Equals.
        /// </summary>
        private class MaterialClaimBoxGroupEqualityComparer : IEqualityComparer<MaterialClaimBoxGroup>
        {

            public bool Equals(MaterialClaimBoxGroup? x, MaterialClaimBoxGroup? y)
            {
                if (x == null && y == null)
                {
                    return true;
                }
                else if (x == null || y == null)
                {
                    return false;
                }
                else
                {
                    return x.MaterialId == y.MaterialId;
                }
            }

            public int GetHashCode(MaterialClaimBoxGroup obj)
            {
                return obj.MaterialId.GetHashCode();
            }
        }
    }
}

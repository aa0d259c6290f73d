/*
 * Shows the material claims of the current production line in pages of 20, together with two
 * detail lists for the selected claim: its boxes and its job groups. OnInitialized loads page 0 of
 * the claims. After each claims load, the selection is moved to the item with the same Id or else
 * to the first item. Each change of SelectedMaterialClaim runs RefreshDetails, which loads boxes
 * and then jobs from page 0. The claims list drops overlapping calls through IsRefreshing, while
 * each detail list uses its own version counter, so a newer request takes over from an older one.
 */
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// Interaction logic for MaterialClaimsView.xaml
    /// </summary>
    public partial class MaterialClaimsView : UserControl
    {
        public static readonly DependencyProperty IsRefreshingProperty = DependencyProperty.Register("IsRefreshing", typeof(bool), typeof(MaterialClaimsView));
        public static readonly DependencyProperty SelectedMaterialClaimProperty = DependencyProperty.Register("SelectedMaterialClaim", typeof(MaterialClaim), typeof(MaterialClaimsView));
        public static readonly DependencyProperty IsRefreshingDetailsProperty = DependencyProperty.Register("IsRefreshingDetails", typeof(bool), typeof(MaterialClaimsView));

        public PageCollection<MaterialClaim> MaterialClaims { get; } = new PageCollection<MaterialClaim>(20);

        public PageCollection<MaterialClaimBox> MaterialBoxes { get; } = new PageCollection<MaterialClaimBox>(20);

        public PageCollection<MaterialClaimJobGroup> MaterialClaimJobs { get; } = new PageCollection<MaterialClaimJobGroup>(20);

        /// <summary>
        /// Incremented when a load starts. A load whose number no longer matches after its await
        /// discards its page and leaves the busy flag to the newer load.
        /// </summary>
        private int refreshBoxesVersion;
        private int refreshJobsVersion;

        public MaterialClaimsView()
        {
            this.InitializeComponent();
        }

        public bool IsRefreshing
        {
            get => (bool)this.GetValue(MaterialClaimsView.IsRefreshingProperty);
            set => this.SetValue(MaterialClaimsView.IsRefreshingProperty, value);
        }

        public bool IsRefreshingDetails
        {
            get => (bool)this.GetValue(MaterialClaimsView.IsRefreshingDetailsProperty);
            set => this.SetValue(MaterialClaimsView.IsRefreshingDetailsProperty, value);
        }

        public MaterialClaim SelectedMaterialClaim
        {
            get => (MaterialClaim)this.GetValue(MaterialClaimsView.SelectedMaterialClaimProperty);
            set => this.SetValue(MaterialClaimsView.SelectedMaterialClaimProperty, value);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Loading starts at initialization rather than on Loaded, so there is no IsLoaded
            // check here.
            this.Refresh(0);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Each value change, including the reassignment done after a claims reload, reloads
            // both detail lists from page 0.
            if (e.Property == MaterialClaimsView.SelectedMaterialClaimProperty)
            {
                this.RefreshDetails(0);
            }
        }

        private async void Refresh(int pageIndex)
        {
            await RefreshAsync(pageIndex);
        }

        private async Task RefreshAsync(int pageIndex)
        {
            if (IsRefreshing)
            {
                return;
            }

            try
            {
                IsRefreshing = true;
                // The Id is taken before Assign replaces the items, so the same claim can be found
                // again in the new page.
                var selectedId = this.SelectedMaterialClaim?.Id;
                var page = await MaterialClaimHelper.SearchAsync(BusinessContent.Default.ProductionLine.Id, this.MaterialClaims.PageSize, pageIndex);
                if (page != null)
                {
                    this.MaterialClaims.Assign(page);
                    if (selectedId != null)
                    {
                        // Example: if Id 42 was selected and the reloaded page still holds 42,
                        // that item is selected again. If it is gone, the first item is selected,
                        // or null when the page is empty.
                        var selectedItem = this.MaterialClaims.FirstOrDefault(mc => mc.Id == selectedId.Value);
                        if (selectedItem != null)
                        {
                            this.SelectedMaterialClaim = selectedItem;
                            // Returning here still runs the finally block, so IsRefreshing is
                            // cleared.
                            return;
                        }
                    }

                    // With a null selection, the detail loads fetch nothing and the detail lists
                    // keep their previous contents.
                    this.SelectedMaterialClaim = this.MaterialClaims.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Refresh(this.MaterialClaims.PageIndex);
        }

        private async void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is PaginationParameter parameter)
            {
                // Reference comparison on the pager's DataSource decides which of the three lists
                // moves to the requested page.
                if (parameter.DataSource == this.MaterialClaims)
                {
                    this.Refresh(parameter.PageIndex);
                }
                else if (parameter.DataSource == this.MaterialBoxes)
                {
                    await this.RefreshBoxesAsync(parameter.PageIndex);
                }
                else if (parameter.DataSource == this.MaterialClaimJobs)
                {
                    await this.RefreshJobsAsync(parameter.PageIndex);
                }
            }
        }

        /// <summary>
        /// Boxes and jobs share IsRefreshingDetails as their busy flag. A newer request for the same
        /// list, e.g. from a new selection, supersedes one still loading.
        /// </summary>
        private async Task RefreshJobsAsync(int pageIndex)
        {
            // The version is taken before the await so it can be compared with the counter once
            // the server replies.
            var version = ++this.refreshJobsVersion;

            try
            {
                IsRefreshingDetails = true;

                var mc = this.SelectedMaterialClaim;
                if (mc != null)
                {
                    var page = await MaterialClaimHelper.GetMaterialClaimJobGroupsAsync(mc.Id, this.MaterialClaimJobs.PageSize, pageIndex);
                    // Another jobs load started during the await, so this older result is thrown
                    // away.
                    if (version != this.refreshJobsVersion) return;
                    if (page != null)
                    {
                        this.MaterialClaimJobs.Assign(page);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Only the newest jobs load clears the flag. Because boxes share the flag, it
                // briefly drops between the two loads in RefreshDetails.
                if (version == this.refreshJobsVersion) IsRefreshingDetails = false;
            }
        }

        private async Task RefreshBoxesAsync(int pageIndex)
        {
            var version = ++this.refreshBoxesVersion;

            try
            {
                IsRefreshingDetails = true;

                var mc = this.SelectedMaterialClaim;
                if (mc != null)
                {
                    var page = await MaterialClaimHelper.GetMaterialBoxesAsync(mc.Id, this.MaterialBoxes.PageSize, pageIndex);
                    if (version != this.refreshBoxesVersion) return;
                    if (page != null)
                    {
                        this.MaterialBoxes.Assign(page);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                if (version == this.refreshBoxesVersion) IsRefreshingDetails = false;
            }
        }

        /// <summary>
        /// Boxes are loaded first, then jobs.
        /// </summary>
        private async void RefreshDetails(int pageIndex)
        {
            // Both lists receive the same pageIndex, which is 0 when the call comes from a
            // selection change. Jobs start only after the boxes load ends, including when it
            // fails, since RefreshBoxesAsync catches its own exceptions.
            await this.RefreshBoxesAsync(pageIndex);
            await this.RefreshJobsAsync(pageIndex);
        }
    }
}

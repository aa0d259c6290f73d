/*
 * Lists line-side material boxes for the current production line in pages of 20, filtered by a
 * material type choice and by search words. The chosen type is restored from Settings when the
 * control is built and written back on each change. Changing it after the control has loaded
 * reloads from page 0. Every reload path, whether the Loaded event, a command or a public Refresh
 * overload, ends in RefreshAsync(int), which uses IsRefreshing as a guard, so a call made while a
 * load is running is dropped rather than queued.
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
    /// Interaction logic for LineSideMaterialsView.xaml
    /// </summary>
    public partial class LineSideMaterialsView : UserControl
    {
        /// <summary>
        /// Dependency properties so the XAML can bind to them; IsRefreshing also serves as the
        /// re-entrancy guard in RefreshAsync(int).
        /// </summary>
        public static readonly DependencyProperty IsRefreshingProperty = DependencyProperty.Register("IsRefreshing", typeof(bool), typeof(LineSideMaterialsView));
        public static readonly DependencyProperty SelectedTypeProperty = DependencyProperty.Register("SelectedType", typeof(OptionItem), typeof(LineSideMaterialsView));
        public static readonly DependencyProperty SearchWordsProperty = DependencyProperty.Register("SearchWords", typeof(string), typeof(LineSideMaterialsView));

        /// <summary>
        /// The 20 given here is sent to the server as the page size on each search.
        /// </summary>
        public PageCollection<MaterialBox> Materials { get; } = new PageCollection<MaterialBox>(20);

        /// <summary>
        /// Order matters: RefreshAsync compares SelectedType by reference with TypeList[1] and
        /// TypeList[2], so reordering these items changes the filter that is sent.
        /// </summary>
        public OptionItem[] TypeList { get; } = new OptionItem[]
        {
            new OptionItem("All", FilterMaterialType.All),
            new OptionItem("Normal Materials", FilterMaterialType.Normal),
            new OptionItem("Small Piece Materials", FilterMaterialType.SmallPiece)
        };

        public LineSideMaterialsView()
        {
            InitializeComponent();

            // Looks up the saved enum value in TypeList and falls back to the first item ("All")
            // when nothing matches. IsLoaded is still false here, so OnPropertyChanged only saves
            // the setting and does not search.
            this.SelectedType = this.TypeList.FirstOrDefault(tl => tl.EqualsValue(Settings.Default.GetEnum<FilterMaterialType>("FilterLineMaterialType")))
                ?? this.TypeList.FirstOrDefault()
                ;

            // The first load is deferred until the control is in the visual tree.
            this.Loaded += new RoutedEventHandler(this.LineSideMaterialsView_Loaded);
        }

        public bool IsRefreshing
        {
            get => (bool)this.GetValue(LineSideMaterialsView.IsRefreshingProperty);
            set => this.SetValue(LineSideMaterialsView.IsRefreshingProperty, value);
        }

        public OptionItem SelectedType
        {
            get => (OptionItem)this.GetValue(LineSideMaterialsView.SelectedTypeProperty);
            set => this.SetValue(LineSideMaterialsView.SelectedTypeProperty, value);
        }

        public string SearchWords
        {
            get => (string)this.GetValue(LineSideMaterialsView.SearchWordsProperty);
            set => this.SetValue(LineSideMaterialsView.SearchWordsProperty, value);
        }

        private void LineSideMaterialsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-attached; loading only while the list
            // is empty keeps the current page on later attachments.
            if (!this.Materials.Any())
            {
                this.Refresh(this.Materials.PageIndex);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == LineSideMaterialsView.SelectedTypeProperty)
            {
                // After loading, a new filter restarts at page 0, because the old page index may
                // not exist in the filtered results.
                if (this.IsLoaded)
                {
                    this.Refresh(0);
                }

                // If SelectedType is null or its Value is not a FilterMaterialType, the cast
                // yields null and null is stored.
                Settings.Default.Set("FilterLineMaterialType", this.SelectedType?.Value as FilterMaterialType?);
            }
        }

        /// <summary>
        /// async void wrappers for event handlers that call and forget. RefreshAsync catches its
        /// own exceptions, so nothing escapes here.
        /// </summary>
        public async void Refresh()
        {
            await RefreshAsync();
        }

        public Task RefreshAsync()
        {
            return this.RefreshAsync(this.Materials.PageIndex);
        }

        public async void Refresh(int pageIndex)
        {
            await RefreshAsync(pageIndex);
        }

        public async Task RefreshAsync(int pageIndex)
        {
            // A load already in progress wins, so a search issued during a refresh returns without
            // fetching anything.
            if (this.IsRefreshing)
            {
                return;
            }

            try
            {
                this.IsRefreshing = true;

                // "Normal Materials" sends false, "Small Piece Materials" sends true, and "All" or
                // any other selection sends null.
                bool? isSmallPiece = null;
                if (this.SelectedType == this.TypeList[1])
                {
                    isSmallPiece = false;
                }
                else if (this.SelectedType == this.TypeList[2])
                {
                    isSmallPiece = true;
                }

                // If the server returns a null page, the current contents and page index stay as
                // they are.
                var page = await ProductionHelper.SearchLineSideMaterialsAsync(BusinessContent.Default.ProductionLine.Id, isSmallPiece, this.SearchWords, this.Materials.PageSize, pageIndex);
                if (page != null)
                {
                    this.Materials.Assign(page);
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Cleared in finally so that a failed request does not block later refreshes.
                this.IsRefreshing = false;
            }
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is PaginationParameter parameter)
            {
                this.Refresh(parameter.PageIndex);
            }
        }

        private void Select_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is MaterialBox materialBox)
            {
                // Toggles selection on the client only; no server call is made.
                materialBox.IsSelected = !materialBox.IsSelected;
            }
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Refresh(this.Materials.PageIndex);
        }

        private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A new search always starts from the first page.
            this.Refresh(0);
        }
    }
}

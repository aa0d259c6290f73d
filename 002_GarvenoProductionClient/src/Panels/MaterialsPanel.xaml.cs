/*
 * Offers a fixed list of material views and remembers which one the user picked, using the
 * "MaterialsPanelViewType" setting. The constructor builds the list, runs InitializeComponent,
 * then restores the saved choice. Every later change of SelectedViewType passes through
 * OnPropertyChanged and writes the chosen Name back to that setting.
 */
using Garveno.Client;
using Garveno.ProductionClient.BusinessComponents;
using Garveno.ProductionClient.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Garveno.ProductionClient.Panels
{
    /// <summary>
    /// Interaction logic for MaterialsPanel.xaml
    /// </summary>
    public partial class MaterialsPanel
    {
        /// <summary>
        /// Registered with no default value, so SelectedViewType is null until the constructor
        /// assigns it.
        /// </summary>
        public static readonly DependencyProperty SelectedViewTypeProperty = DependencyProperty.Register(nameof(SelectedViewType), typeof(ViewTypeInfo), typeof(MaterialsPanel));

        public List<ViewTypeInfo> ViewTypes
        {
            get;
        }

        public ViewTypeInfo SelectedViewType
        {
            get { return (ViewTypeInfo)GetValue(SelectedViewTypeProperty); }
            set { SetValue(SelectedViewTypeProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == SelectedViewTypeProperty)
            {
                OnCurrentViewChanged();
            }
        }

        private void OnCurrentViewChanged()
        {
            // A cleared selection stores null, because SelectedViewType?.Name yields null.
            Settings.Default.Set("MaterialsPanelViewType", SelectedViewType?.Name);
        }

        public MaterialsPanel()
        {
            // Filled before InitializeComponent because ViewTypes raises no change notification,
            // so the list must exist before any binding reads it.
            this.ViewTypes = new List<ViewTypeInfo>
            {
                new ViewTypeInfo { Name = "MaterialClaims", Title = "Material Claims", ViewType = typeof(MaterialClaimsView) },
                new ViewTypeInfo { Name = "MaterialSupplements", Title = "Material Supplements", ViewType = typeof(MaterialSupplementsView) },
                new ViewTypeInfo { Name = "MaterialReturns", Title = "Material Returns", ViewType = typeof(MaterialReturnsView) },
                new ViewTypeInfo { Name = "MaterialScraps", Title = "Material Scraps", ViewType = typeof(MaterialScrapsView) },
                new ViewTypeInfo { Name = "LineSideMaterials", Title = "Line Side Materials", ViewType = typeof(LineSideMaterialsView) },
                new ViewTypeInfo { Name = nameof(UnregisteredMaterialsView), Title = "Unregistered Materials", ViewType = typeof(UnregisteredMaterialsView) },
                new ViewTypeInfo { Name = nameof(StockInListView), Title = "Stock In Form", ViewType = typeof(StockInListView) },
            };
            InitializeComponent();

            string defaultViewTypeName = Settings.Default.Get("MaterialsPanelViewType");
            // If the saved name matches no entry, the first entry ("MaterialClaims") is chosen.
            // That assignment fires OnPropertyChanged, which saves "MaterialClaims" as the new
            // setting.
            this.SelectedViewType = this.ViewTypes.FirstOrDefault(vt => vt.Name == defaultViewTypeName) ?? this.ViewTypes.First();
        }
    }
}

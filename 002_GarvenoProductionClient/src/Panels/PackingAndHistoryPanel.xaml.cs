/*
 * Hosts two switchable views, manual boxing and packing history, and remembers the chosen one. The
 * constructor restores the last choice from Settings.Default under "PackingAndHistoryViewType",
 * and every later change of SelectedViewType writes its name back to the same key.
 */
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Panels;
using Garveno.Client;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Garveno.ProductionClient.Panels
{
    /// <summary>
    /// PackingAndHistoryPanel.xaml 的交互逻辑
    /// </summary>
    public partial class PackingAndHistoryPanel : UserControl
    {
        public static readonly DependencyProperty SelectedViewTypeProperty = DependencyProperty.Register(nameof(SelectedViewType), typeof(ViewTypeInfo), typeof(PackingAndHistoryPanel));

        public PackingAndHistoryPanel()
        {
            // ViewTypes is filled before the saved name is looked up, because the lookup below
            // searches this list.
            ViewTypes = new List<ViewTypeInfo>
            {
                new ViewTypeInfo
                {
                    Name = "ProductBoxingPanel",
                    Title = "Manual Boxing",
                    ViewType = typeof(ProductBoxingPanel)
                },
                new ViewTypeInfo
                {
                    Name = "PackingHistoryPanel",
                    Title = "Packing History",
                    ViewType = typeof(PackingHistoryPanel)
                },
            };
            InitializeComponent();

            var filter = Settings.Default.Get<string>("PackingAndHistoryViewType");
            // If the stored name is null or matches no entry, the first entry
            // ("ProductBoxingPanel") is selected.
            SelectedViewType = ViewTypes.FirstOrDefault(vt => vt.Name == filter) ?? ViewTypes.First();
        }

        public List<ViewTypeInfo> ViewTypes { get; }

        public ViewTypeInfo SelectedViewType
        {
            get => (ViewTypeInfo)GetValue(SelectedViewTypeProperty);
            set => SetValue(SelectedViewTypeProperty, value);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // This also runs for the assignment made in the constructor, so the restored or
            // fallback choice is written straight back to settings.
            if (e.Property == SelectedViewTypeProperty)
            {
                OnCurrentViewChanged();
            }
        }

        private void OnCurrentViewChanged()
        {
            // A null selection stores a null name, which the constructor later treats as "use the
            // first view".
            Settings.Default.Set("PackingAndHistoryViewType", SelectedViewType?.Name);
        }
    }
}

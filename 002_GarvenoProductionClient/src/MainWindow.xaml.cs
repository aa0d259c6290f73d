using Garveno.ProductionClient.Panels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// The program's window after login: the production line, the message band, the main menu and
    /// the panels, switched by a ViewTypeInfo list; it opens on the first panel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static readonly DependencyProperty SelectedViewTypeProperty = DependencyProperty.Register(nameof(SelectedViewType), typeof(ViewTypeInfo), typeof(MainWindow));

        private readonly MainMenuBox mainMenu = new MainMenuBox();

        public MainWindow()
        {
            ViewTypes = new List<ViewTypeInfo>
            {
                new ViewTypeInfo { Name = nameof(WorkStationsPanel), Title = "Work Stations", ViewType = typeof(WorkStationsPanel) },
                new ViewTypeInfo { Name = nameof(ProductionTaskPanel), Title = "Production Tasks", ViewType = typeof(ProductionTaskPanel) },
                new ViewTypeInfo { Name = nameof(MaterialsPanel), Title = "Materials", ViewType = typeof(MaterialsPanel) },
                new ViewTypeInfo { Name = nameof(MaterialBoxingPanel), Title = "Material Boxing", ViewType = typeof(MaterialBoxingPanel) },
                new ViewTypeInfo { Name = nameof(PackingAndHistoryPanel), Title = "Packing", ViewType = typeof(PackingAndHistoryPanel) },
                new ViewTypeInfo { Name = nameof(ProductInStockPanel), Title = "Stock In", ViewType = typeof(ProductInStockPanel) },
                new ViewTypeInfo { Name = nameof(RepairPanel), Title = "Repair", ViewType = typeof(RepairPanel) },
                new ViewTypeInfo { Name = nameof(DisassemblePanel), Title = "Disassemble", ViewType = typeof(DisassemblePanel) },
                new ViewTypeInfo { Name = nameof(NotificationsPanel), Title = "Notifications", ViewType = typeof(NotificationsPanel) },
                new ViewTypeInfo { Name = nameof(PrintPanel), Title = "Print Jobs", ViewType = typeof(PrintPanel) },
            };
            InitializeComponent();

            SelectedViewType = ViewTypes.First();
        }

        public List<ViewTypeInfo> ViewTypes { get; }

        public ViewTypeInfo SelectedViewType
        {
            get => (ViewTypeInfo)GetValue(SelectedViewTypeProperty);
            set => SetValue(SelectedViewTypeProperty, value);
        }

        private void MainMenu_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AppStatus.Default.ShowPopup(mainMenu);
        }

        /// <summary>
        /// The program runs until it is shut down explicitly (the login box comes first), so
        /// closing the main window ends it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Application.Current.Shutdown();
        }
    }
}

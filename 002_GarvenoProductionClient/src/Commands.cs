using System.Windows.Input;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// Routed commands shared by the program's controls and views.
    /// </summary>
    public static class Commands
    {
        public static readonly RoutedUICommand KeyPress = new RoutedUICommand("Key Press", nameof(KeyPress), typeof(Commands));
        public static readonly RoutedUICommand ClosePopup = new RoutedUICommand("Close", nameof(ClosePopup), typeof(Commands));
        public static readonly RoutedUICommand Cancel = new RoutedUICommand("Cancel", nameof(Cancel), typeof(Commands));
        public static readonly RoutedUICommand SimulateBarcode = new RoutedUICommand("Simulate Barcode Scan", nameof(SimulateBarcode), typeof(Commands));
        public static readonly RoutedUICommand Test = new RoutedUICommand("Test Print", nameof(Test), typeof(Commands));
        public static readonly RoutedUICommand MainMenu = new RoutedUICommand("Menu", nameof(MainMenu), typeof(Commands));
    }
}

using System.Windows.Input;

namespace Garveno.ProductionClient.Dialogs
{
    /// <summary>
    /// Routed commands of the dialogs.
    /// </summary>
    public static class DialogCommands
    {
        public static readonly RoutedUICommand Submit = new RoutedUICommand("Submit", nameof(Submit), typeof(DialogCommands));
        public static readonly RoutedUICommand ForceClose = new RoutedUICommand("Force Close", nameof(ForceClose), typeof(DialogCommands));
    }
}

/*
 * Plain data holder bundling a waiting display's name, message text, cancel permission and cancel
 * handler.
 */
using System.Windows;

namespace Garveno.ProductionClient
{
    public class ShowWaitingArgs
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public bool AllowCancel { get; set; }

        public RoutedEventHandler CancelHandler { get; set; }
    }
}

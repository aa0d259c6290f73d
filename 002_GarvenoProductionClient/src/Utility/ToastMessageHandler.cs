/*
 * Shows a message as a non-blocking toast, picking error, warning or information style from its
 * level, and puts the station code first when the message carries one.
 */
using Garveno.Client;

namespace Garveno.ProductionClient.Utility
{
    class ToastMessageHandler : IMessageHandler
    {
        public static readonly ToastMessageHandler Default = new ToastMessageHandler();
        public void ShowMessage(Garveno.ProductionClient.Models.Message message)
        {
            // A null body becomes empty; it is used unchanged when no station code is present.
            var body = message.Body ?? string.Empty;
            if (!string.IsNullOrEmpty(message.ProductionUnitCode))
                body = string.Format("{0}: {1}\n", Lang.Current.GetText("Work Station"), message.ProductionUnitCode) + Lang.Current.GetText(message.Body);
            switch (message.Level)
            {
                case Garveno.ProductionClient.Models.MessageLevel.Error:
                case Garveno.ProductionClient.Models.MessageLevel.FatalError:
                    Toast.Default.Error(body, message.Title);
                    break;
                case Garveno.ProductionClient.Models.MessageLevel.Warning:
                    Toast.Default.Warning(body, message.Title);
                    break;
                default:
                    Toast.Default.Information(body, message.Title);
                    break;
            }
        }
        public bool IsSupport(Garveno.ProductionClient.Models.MessageBehaviour behaviours)
        {
            return (behaviours & Garveno.ProductionClient.Models.MessageBehaviour.Toast) == Garveno.ProductionClient.Models.MessageBehaviour.Toast;
        }
    }
}

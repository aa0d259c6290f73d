/*
 * Shows a message as a modal dialog owned by the application's main window, choosing the dialog
 * style from the message level.
 */
using System.Windows;
using Garveno.Client;

namespace Garveno.ProductionClient.Utility
{
    class DialogMessageHandler : IMessageHandler
    {
        public static readonly DialogMessageHandler Default = new DialogMessageHandler();
        public void ShowMessage(Garveno.ProductionClient.Models.Message message)
        {
            // Error and FatalError share the error dialog, Warning gets the warning dialog, and
            // every other level falls to the information dialog.
            switch (message.Level)
            {
                case Garveno.ProductionClient.Models.MessageLevel.Error:
                case Garveno.ProductionClient.Models.MessageLevel.FatalError:
                    MessageDialog.Error(Application.Current.MainWindow, message.Body, message.Title);
                    break;
                case Garveno.ProductionClient.Models.MessageLevel.Warning:
                    MessageDialog.Warning(Application.Current.MainWindow, message.Body, message.Title);
                    break;
                default:
                    MessageDialog.Information(Application.Current.MainWindow, message.Body, message.Title);
                    break;
            }
        }
        /// <summary>
        /// Behaviours are flags, so this handler applies whenever the Dialog bit is set, even
        /// alongside Toast or Voice.
        /// </summary>
        public bool IsSupport(Garveno.ProductionClient.Models.MessageBehaviour behaviours)
        {
            return (behaviours & Garveno.ProductionClient.Models.MessageBehaviour.Dialog) == Garveno.ProductionClient.Models.MessageBehaviour.Dialog;
        }
    }
}

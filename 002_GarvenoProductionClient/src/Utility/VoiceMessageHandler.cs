/*
 * Speaks a message aloud through the shared VoiceEngine when the Voice behaviour flag is set.
 */
using Garveno.Client;
using Garveno.ProductionClient.Utility.Voice;

namespace Garveno.ProductionClient.Utility
{
    public class VoiceMessageHandler : IMessageHandler
    {
        public static readonly VoiceMessageHandler Default = new VoiceMessageHandler();
        public void ShowMessage(Garveno.ProductionClient.Models.Message message)
        {
            // voice speaks summary of the message
            if (!string.IsNullOrEmpty(message.Summary))
            {
                // Uses the default voice options, so the prelude follows the VoiceOptions setting.
                VoiceEngine.Default.PlayVoiceText(message.Summary);
                return;
            }
            // Without a summary, title and body are spoken together joined by a comma, e.g.
            // "Error,Out of stock"; with no title only the body is spoken.
            if (!string.IsNullOrEmpty(message.Title))
            {
                VoiceEngine.Default.PlayVoiceText(message.Title + "," + message.Body);
                return;
            }
            VoiceEngine.Default.PlayVoiceText(message.Body);
        }
        public bool IsSupport(Garveno.ProductionClient.Models.MessageBehaviour behaviours)
        {
            return (behaviours & Garveno.ProductionClient.Models.MessageBehaviour.Voice) == Garveno.ProductionClient.Models.MessageBehaviour.Voice;
        }
    }
}

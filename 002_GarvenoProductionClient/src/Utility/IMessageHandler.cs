using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Utility
{
    /// <summary>
    /// Contract for a presenter that reports supported MessageBehaviour flags and shows a Message.
    /// </summary>
    public interface IMessageHandler
    {
        bool IsSupport(MessageBehaviour behaviours);

        void ShowMessage(Message message);
    }
}

/*
 * Contract for named command handlers that act on one string argument.
 */
namespace Garveno.DesktopAssistant
{
    public interface ICommandHandler
    {
        string Name { get; }
        void Execute(string args);
    }
}

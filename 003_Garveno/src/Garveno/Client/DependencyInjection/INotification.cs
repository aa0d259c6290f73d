/*
 * A service that shows messages to the user; ClientProgram keeps the registered ones.
 */
namespace Garveno.Client.DependencyInjection
{
    public interface INotification
    {
        void Error(string text, string caption = null);

        void Exception(System.Exception exception, string caption = null);

        void Information(string text, string caption = null);

        void Warning(string text, string caption = null);
    }
}

/*
 * Passes each error, exception, information or warning call on to every INotification service that
 * the current ClientProgram returns, so callers can report through one shared instance without
 * knowing which notifiers are registered.
 */
namespace Garveno.Client
{
    public class Notification : Garveno.Client.DependencyInjection.INotification
    {
        /// <summary>
        /// Shared instance for code that has no notifier of its own; it holds no state.
        /// </summary>
        public static readonly Notification Default = new Notification();
        public void Error(string text, string caption = null)
        {
            // The service list is fetched anew on every call, so notifiers registered later still
            // receive messages; with none registered, nothing happens.
            foreach (Garveno.Client.DependencyInjection.INotification notify in Garveno.Client.ClientProgram.Current.GetServices<Garveno.Client.DependencyInjection.INotification>())
            {
                notify.Error(text, caption);
            }
        }
        public void Exception(System.Exception exception, string caption = null)
        {
            foreach (Garveno.Client.DependencyInjection.INotification notify in Garveno.Client.ClientProgram.Current.GetServices<Garveno.Client.DependencyInjection.INotification>())
            {
                notify.Exception(exception, caption);
            }
        }
        public void Information(string text, string caption = null)
        {
            foreach (Garveno.Client.DependencyInjection.INotification notify in Garveno.Client.ClientProgram.Current.GetServices<Garveno.Client.DependencyInjection.INotification>())
            {
                notify.Information(text, caption);
            }
        }
        public void Warning(string text, string caption = null)
        {
            foreach (Garveno.Client.DependencyInjection.INotification notify in Garveno.Client.ClientProgram.Current.GetServices<Garveno.Client.DependencyInjection.INotification>())
            {
                notify.Warning(text, caption);
            }
        }
    }
}

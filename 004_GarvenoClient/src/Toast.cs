using System;
using System.Windows;
using Garveno.Client.Dialogs;

namespace Garveno.Client
{
    /// <summary>
    /// Short notices that pop up at the bottom right of the screen and close by themselves, without
    /// taking the focus. Texts are translated; any thread may call.
    /// </summary>
    public class Toast
    {
        public static readonly Toast Default = new Toast();

        /// <summary>
        /// How long a notice stays open.
        /// </summary>
        public TimeSpan Duration { get; } = TimeSpan.FromSeconds(5);

        public void Information(string text, string caption = null)
        {
            this.Show(ToastLevel.Information, text, caption ?? "Information");
        }

        public void Warning(string text, string caption = null)
        {
            this.Show(ToastLevel.Warning, text, caption ?? "Warning");
        }

        public void Error(string text, string caption = null)
        {
            this.Show(ToastLevel.Error, text, caption ?? "Error");
        }

        public void Exception(Exception exception, string caption = null)
        {
            this.Show(ToastLevel.Error, exception.GetOrigin().Message, caption ?? "Exception");
        }

        private void Show(ToastLevel level, string text, string caption)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => this.Show(level, text, caption)));
                return;
            }
            ToastWindow.Open(level, Lang.Current.GetText(text), Lang.Current.GetText(caption), this.Duration);
        }
    }
}

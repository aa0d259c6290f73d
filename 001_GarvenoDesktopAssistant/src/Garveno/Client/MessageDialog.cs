using System;
using System.Windows.Forms;

namespace Garveno.Client
{
    /// <summary>
    /// Message boxes of the Desktop Assistant (WinForms; the WPF one of GarvenoClient does not run under Mono).
    /// Texts and captions are looked up in the current language.
    /// </summary>
    public class MessageDialog
    {
        public static void Information(string text, string caption = null)
        {
            MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Information"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void Error(string text, string caption = null)
        {
            MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void Exception(Exception exception, string caption = null)
        {
            MessageBox.Show(Lang.Current.GetText(exception.GetOrigin().Message), Lang.Current.GetText(caption ?? "Exception"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ConfirmToDo(string text, Action action, string caption = null, bool defaultValue = false)
        {
            if (MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Confirm"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question,
                defaultValue ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2) == DialogResult.OK)
            {
                action?.Invoke();
            }
        }
    }
}

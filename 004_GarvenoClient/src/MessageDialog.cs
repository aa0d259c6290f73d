/*
 * Shows modal WPF message boxes for information, warnings, errors, exceptions and confirmations,
 * passing every message and caption through Lang.Current.GetText before display. Each kind comes
 * in three overloads: one unowned, one taking a Window that falls back to unowned when null, and
 * one taking any DependencyObject whose hosting window is found with Window.GetWindow. A null
 * caption is replaced by a fixed default word for each kind, and that word also goes through
 * GetText. The explicit INotification members reach the same dialogs through that interface,
 * always without an owner window.
 */
using System;
using System.Windows;

namespace Garveno.Client
{
    /// <summary>
    /// Instances hold no state; an instance only serves the INotification members, which forward to
    /// the static methods.
    /// </summary>
    public class MessageDialog : DependencyInjection.INotification
    {
        /// <summary>
        /// Example: Information("Saved") shows GetText("Saved") under the caption
        /// GetText("Information") with a single OK button.
        /// </summary>
        public static void Information(string text, string caption = null)
        {
            MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Information"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void Information(Window owner, string text, string caption = null)
        {
            // A null owner is accepted here and selects the unowned call instead of passing null
            // to MessageBox.Show.
            if (owner != null)
                MessageBox.Show(owner, Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Information"), MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Information"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void Information(DependencyObject owner, string text, string caption = null)
        {
            // Window.GetWindow walks up from owner to the window that hosts it. An element not yet
            // placed in a window yields null, which falls back to an unowned box. owner itself
            // must not be null, because Window.GetWindow throws on a null argument.
            var window = Window.GetWindow(owner);
            if (window != null)
                MessageBox.Show(window, Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Information"), MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Information"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Same owner handling as Information, with the Warning icon and the default caption
        /// "Warning".
        /// </summary>
        public static void Warning(string text, string caption = null)
        {
            MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void Warning(Window owner, string text, string caption = null)
        {
            if (owner != null)
                MessageBox.Show(owner, Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
            else
                MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void Warning(DependencyObject owner, string text, string caption = null)
        {
            var window = Window.GetWindow(owner);
            if (window != null)
                MessageBox.Show(window, Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
            else
                MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Same three-way owner handling with the Error icon. Exception below uses this icon too
        /// but has its own default caption.
        /// </summary>
        public static void Error(string text, string caption = null)
        {
            MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void Error(Window owner, string text, string caption = null)
        {
            if (owner != null)
                MessageBox.Show(owner, Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            else
                MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void Error(DependencyObject owner, string text, string caption = null)
        {
            var window = Window.GetWindow(owner);
            if (window != null)
                MessageBox.Show(window, Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            else
                MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Only the Message of exception.GetOrigin() is shown, not that of exception itself, and it
        /// goes through GetText like plain text.
        /// </summary>
        public static void Exception(Exception exception, string caption = null)
        {
            MessageBox.Show(Lang.Current.GetText(exception.GetOrigin().Message), Lang.Current.GetText(caption ?? "Exception"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void Exception(Window owner, Exception exception, string caption = null)
        {
            if (owner != null)
                MessageBox.Show(owner, Lang.Current.GetText(exception.GetOrigin().Message), Lang.Current.GetText(caption ?? "Exception"), MessageBoxButton.OK, MessageBoxImage.Error);
            else
                MessageBox.Show(Lang.Current.GetText(exception.GetOrigin().Message), Lang.Current.GetText(caption ?? "Exception"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void Exception(DependencyObject owner, Exception exception, string caption = null)
        {
            var window = Window.GetWindow(owner);
            if (window != null)
                MessageBox.Show(window, Lang.Current.GetText(exception.GetOrigin().Message), Lang.Current.GetText(caption ?? "Exception"), MessageBoxButton.OK, MessageBoxImage.Error);
            else
                MessageBox.Show(Lang.Current.GetText(exception.GetOrigin().Message), Lang.Current.GetText(caption ?? "Exception"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Returns the button the user chose so the caller can branch on it. The Question icon is
        /// fixed. Example: Confirm("Delete?", buttons: MessageBoxButton.YesNo) returns Yes or No.
        /// </summary>
        public static MessageBoxResult Confirm(string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OKCancel)
        {
            return MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Confirm"), buttons, MessageBoxImage.Question);
        }

        public static MessageBoxResult Confirm(Window owner, string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OKCancel)
        {
            if (owner != null)
                return MessageBox.Show(owner, Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Confirm"), buttons, MessageBoxImage.Question);
            else
                return MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Confirm"), buttons, MessageBoxImage.Question);
        }

        /// <summary>
        /// Same window lookup as the other DependencyObject overloads; the result comes back from
        /// whichever branch runs.
        /// </summary>
        public static MessageBoxResult Confirm(DependencyObject owner, string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OKCancel)
        {
            var window = Window.GetWindow(owner);
            if (window != null)
                return MessageBox.Show(window, Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Confirm"), buttons, MessageBoxImage.Question);
            else
                return MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Confirm"), buttons, MessageBoxImage.Question);
        }

        /// <summary>
        /// defaultValue picks the default button: true makes OK the default and false makes Cancel
        /// the default, so pressing Enter at once cancels unless the caller opts in.
        /// </summary>
        public static void ConfirmToDo(string text, Action action, string caption = null, bool defaultValue = false)
        {
            if (MessageBox.Show(Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Confirm"), MessageBoxButton.OKCancel, MessageBoxImage.Question, defaultValue ? MessageBoxResult.OK : MessageBoxResult.Cancel) == MessageBoxResult.OK)
            {
                // action runs only when OK was chosen and action is not null. With a null action
                // the call is just a confirmation with no effect.
                if (action != null)
                    action();
            }
        }

        public static void ConfirmToDo(Window owner, string text, Action action, string caption = null, bool defaultValue = false)
        {
            // Same decision as the unowned overload, with the box owned by owner.
            if (MessageBox.Show(owner, Lang.Current.GetText(text), Lang.Current.GetText(caption ?? "Confirm"), MessageBoxButton.OKCancel, MessageBoxImage.Question, defaultValue ? MessageBoxResult.OK : MessageBoxResult.Cancel) == MessageBoxResult.OK)
            {
                if (action != null)
                    action();
            }
        }

        public static void ConfirmToDo(DependencyObject owner, string text, Action action, string caption = null, bool defaultValue = false)
        {
            // Resolves the hosting window once and delegates to one of the two overloads above, so
            // the OK check and the action call live in only those two places.
            var window = Window.GetWindow(owner);
            if (window != null)
                ConfirmToDo(window, text, action, caption, defaultValue);
            else
                ConfirmToDo(text, action, caption, defaultValue);
        }

        /// <summary>
        /// Interface callers always get an unowned box. A null caption still becomes "Information"
        /// because the static method applies the default.
        /// </summary>
        void DependencyInjection.INotification.Information(string text, string caption)
        {
            Information(text, caption);
        }

        void DependencyInjection.INotification.Warning(string text, string caption)
        {
            Warning(text, caption);
        }

        void DependencyInjection.INotification.Error(string text, string caption)
        {
            Error(text, caption);
        }

        /// <summary>
        /// Forwards to the static Exception, so interface callers also see only the GetOrigin()
        /// message.
        /// </summary>
        void DependencyInjection.INotification.Exception(Exception exception, string caption)
        {
            Exception(exception, caption);
        }
    }
}

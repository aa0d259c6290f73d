using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Garveno.Client;

namespace Garveno.DesktopAssistant.Dialogs
{
    /// <summary>
    /// Shows a message while a task runs; its continuation gets the task's result on the dialog's
    /// thread. Cancel (or closing the window) only marks the dialog cancelled: the task runs on and
    /// the continuation is told by IsCancelled.
    /// </summary>
    public class LoadingDialog : Form
    {
        private readonly Label messageLabel;
        private readonly List<Action> pendingActions = new List<Action>();
        private bool isShown;
        private bool closeRequested;
        private bool closingByCode;

        public LoadingDialog()
        {
            Icon = Properties.Resources.app;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 110);

            messageLabel = new Label
            {
                Location = new Point(20, 20),
                Size = new Size(320, 40)
            };
            var cancelButton = new Button
            {
                Text = Lang.Current.GetText("Cancel"),
                Location = new Point(260, 70),
                Size = new Size(80, 26)
            };
            cancelButton.Click += (sender, e) => Close();

            Controls.AddRange(new Control[] { messageLabel, cancelButton });
            CancelButton = cancelButton;
        }

        public bool IsCancelled { get; private set; }

        public string Message
        {
            get => messageLabel.Text;
            set => OnUIThread(() => messageLabel.Text = value);
        }

        /// <summary>
        /// Hands the task's result to the continuation once the task ends; a failed task closes the
        /// dialog and shows its exception instead, as does an exception of the continuation.
        /// </summary>
        public void RunTask<TResult>(Task<TResult> task, Action<TResult> continuation)
        {
            task.ContinueWith(t => OnUIThread(() =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    TryClose();
                    if (t.Exception != null && !IsCancelled)
                    {
                        MessageDialog.Exception(t.Exception.GetBaseException());
                    }
                    return;
                }
                try
                {
                    continuation(t.Result);
                }
                catch (Exception ex)
                {
                    MessageDialog.Exception(ex);
                }
            }));
        }

        /// <summary>
        /// Closes the dialog from any thread; before it is shown, it closes as soon as it shows.
        /// </summary>
        public void TryClose()
        {
            OnUIThread(() =>
            {
                closeRequested = true;
                if (!IsDisposed && Visible)
                {
                    closingByCode = true;
                    Close();
                }
            });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Action[] actions;
            lock (pendingActions)
            {
                isShown = true;
                actions = pendingActions.ToArray();
                pendingActions.Clear();
            }
            foreach (var action in actions)
            {
                action();
            }
            if (closeRequested && Visible)
            {
                closingByCode = true;
                Close();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!closingByCode)
            {
                IsCancelled = true;
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Runs the action on the dialog's thread while it is open; before it is shown the action
        /// waits for it, after it is closed the action runs on the caller's thread.
        /// </summary>
        private void OnUIThread(Action action)
        {
            lock (pendingActions)
            {
                if (!isShown)
                {
                    pendingActions.Add(action);
                    return;
                }
            }
            if (InvokeRequired && !IsDisposed && Visible)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}

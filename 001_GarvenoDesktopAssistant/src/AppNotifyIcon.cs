/*
 * Owns the notification-area icon and its context menu of About, Settings, Check Update and Exit.
 * Show must run before Hide or the click handler can act, since they work on the icon it creates.
 * A mouse click on the icon opens the menu at the cursor. About and Settings each keep one dialog,
 * recreate it only after it has been disposed, and show it only when it is not already visible, so
 * repeated clicks never stack copies. Exit asks for confirmation and then ends the application.
 */
using System;
using System.Windows.Forms;
using Garveno.Client;
using Garveno.DesktopAssistant.Dialogs;

namespace Garveno.DesktopAssistant
{
	public class AppNotifyIcon
	{
		private NotifyIcon notifyIcon;

		private AboutDialog AboutDialog;

		private SettingDialog SettingDialog;

		/// <summary>
		/// Each call creates a fresh icon and menu and overwrites the field, so Hide only reaches
		/// the icon from the latest call.
		/// </summary>
		public void Show()
		{
			this.notifyIcon = new NotifyIcon();
			this.notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
			this.notifyIcon.BalloonTipText = Lang.Current.GetText(ClientProgram.Current.ApplicationName);
			this.notifyIcon.ContextMenuStrip = new ContextMenuStrip();
			this.notifyIcon.Icon = Properties.Resources.app;
			this.notifyIcon.Visible = true;
			this.notifyIcon.DoubleClick += this.NotifyIcon_DoubleClick;
			this.notifyIcon.MouseClick += this.NotifyIcon_MouseClick;
			ToolStripMenuItem aboutItem = new ToolStripMenuItem();
			aboutItem.Text = Lang.Current.GetTextWithEllipsis("About");
			aboutItem.Click += this.MenuAbout_Click;
			ToolStripMenuItem settingsItem = new ToolStripMenuItem();
			settingsItem.Text = Lang.Current.GetTextWithEllipsis("Settings");
			settingsItem.Image = Properties.Resources.setting;
			settingsItem.Click += this.MenuSetting_Click;

			ToolStripMenuItem checkUpdateItem = new ToolStripMenuItem();
			checkUpdateItem.Text = Lang.Current.GetTextWithEllipsis("Check Update");
			checkUpdateItem.Click += this.MenuCheckUpdate_Click;

			ToolStripMenuItem exitItem = new ToolStripMenuItem();
			exitItem.Text = Lang.Current.GetText("Exit");
			exitItem.Click += this.MenuExit_Click;

			this.notifyIcon.ContextMenuStrip.Items.Add(aboutItem);
			this.notifyIcon.ContextMenuStrip.Items.Add(settingsItem);
			this.notifyIcon.ContextMenuStrip.Items.Add(checkUpdateItem);
			this.notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
			this.notifyIcon.ContextMenuStrip.Items.Add(exitItem);
		}

		private void MenuAbout_Click(object sender, EventArgs e)
		{
            // A modeless form closed by the user is disposed, so IsDisposed means a new instance
            // is needed rather than reusing the dead one.
            if (AboutDialog == null || AboutDialog.IsDisposed)
            {
                AboutDialog = new AboutDialog()
                {
                    TopMost = true,
                };
            }
			if (!AboutDialog.Visible)
			{
				AboutDialog.Show();
			}
		}

		private void MenuCheckUpdate_Click(object sender, EventArgs e)
		{
            AppContext.Current.CheckUpdate();
		}

		private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
		{
			this.notifyIcon.ContextMenuStrip.Show(Control.MousePosition);
		}
  
		private void MenuSetting_Click(object sender, EventArgs e)
		{
            if (this.SettingDialog == null || this.SettingDialog.IsDisposed)
            {
                this.SettingDialog = new SettingDialog() { TopMost = true, ShowInTaskbar = true };  
            }
            if (!this.SettingDialog.Visible)
            {
                this.SettingDialog.Show();
            }
        }

 
 
		/// <summary>
		/// Reached from both exit paths in AppContext. The null check covers the case where Show
		/// never ran.
		/// </summary>
		public void Hide()
		{
			if (this.notifyIcon != null)
			{
				this.notifyIcon.Visible = false;
				this.notifyIcon.Dispose();
			}
        }
  
        private void NotifyIcon_DoubleClick(object sender, EventArgs e)
		{
		}

		private void MenuTesting_Click(object sender, EventArgs e)
		{
		}

		private void MenuRegister_Click(object sender, EventArgs e)
		{
		}

		private void MenuExit_Click(object sender, EventArgs e)
		{
			// Application.Exit raises ApplicationExit, which hides this icon through AppContext
			// and stops the pipe server in CommandManager.
			MessageDialog.ConfirmToDo("Are you sure you want to exit this program?", delegate
			{
				Application.Exit();
			}, null);
		}
	}
}

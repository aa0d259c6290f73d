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
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem.Text = Lang.Current.GetTextWithEllipsis("About");
			toolStripMenuItem.Click += this.MenuAbout_Click;
			ToolStripMenuItem toolStripMenuItem2 = new ToolStripMenuItem();
			toolStripMenuItem2.Text = Lang.Current.GetTextWithEllipsis("Settings");
			toolStripMenuItem2.Image = Properties.Resources.setting;
			toolStripMenuItem2.Click += this.MenuSetting_Click;

			ToolStripMenuItem toolStripMenuItem3 = new ToolStripMenuItem();
			toolStripMenuItem3.Text = Lang.Current.GetTextWithEllipsis("Check Update");
			toolStripMenuItem3.Click += this.MenuCheckUpdate_Click;

			ToolStripMenuItem toolStripMenuItem4 = new ToolStripMenuItem();
			toolStripMenuItem4.Text = Lang.Current.GetText("Exit");
			toolStripMenuItem4.Click += this.MenuExit_Click;

			this.notifyIcon.ContextMenuStrip.Items.Add(toolStripMenuItem);
			this.notifyIcon.ContextMenuStrip.Items.Add(toolStripMenuItem2);
			this.notifyIcon.ContextMenuStrip.Items.Add(toolStripMenuItem3);
			this.notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
			this.notifyIcon.ContextMenuStrip.Items.Add(toolStripMenuItem4);
		}

		private void MenuAbout_Click(object sender, EventArgs e)
		{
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
			MessageDialog.ConfirmToDo("Are you sure you want to exit this program?", delegate
			{
				Application.Exit();
			}, null);
		}
	}
}

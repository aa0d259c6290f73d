using System.Drawing;
using System.Windows.Forms;
using Garveno.Client;

namespace Garveno.DesktopAssistant.Dialogs
{
    /// <summary>
    /// Shows the program's name and version.
    /// </summary>
    public class AboutDialog : Form
    {
        public AboutDialog()
        {
            Text = Lang.Current.GetText("About");
            Icon = Properties.Resources.app;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 130);

            var nameLabel = new Label
            {
                Text = Lang.Current.GetText(ClientProgram.Current.ApplicationName),
                Font = new Font(Font, FontStyle.Bold),
                Location = new Point(20, 20),
                AutoSize = true
            };
            var versionLabel = new Label
            {
                Text = Lang.Current.GetText("Version") + ": " + ClientProgram.Current.GetVersion(),
                Location = new Point(20, 50),
                AutoSize = true
            };
            var okButton = new Button
            {
                Text = Lang.Current.GetText("OK"),
                Location = new Point(260, 90),
                Size = new Size(80, 26)
            };
            okButton.Click += (sender, e) => Close();

            Controls.AddRange(new Control[] { nameLabel, versionLabel, okButton });
            AcceptButton = okButton;
            CancelButton = okButton;
        }
    }
}

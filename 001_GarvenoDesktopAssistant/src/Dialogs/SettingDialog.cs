using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garveno.Client;
using Garveno.Client.Models;

namespace Garveno.DesktopAssistant.Dialogs
{
    /// <summary>
    /// Chooses the interface language among the loaded ones; it is kept in Settings and applied by
    /// Lang.Initialize at the next start.
    /// </summary>
    public class SettingDialog : Form
    {
        private readonly ComboBox languageBox;

        public SettingDialog()
        {
            Text = Lang.Current.GetText("Settings");
            Icon = Properties.Resources.app;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 140);

            var languageLabel = new Label
            {
                Text = Lang.Current.GetText("Language"),
                Location = new Point(20, 23),
                AutoSize = true
            };
            languageBox = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(120, 20),
                Size = new Size(220, 24)
            };
            languageBox.Items.AddRange(Lang.Languages.ToArray());
            string code = Settings.Default.Get(Lang.SettingName) ?? Lang.Current.Code;
            languageBox.SelectedItem = Lang.Languages.FirstOrDefault(l => string.Equals(l.Code, code, System.StringComparison.OrdinalIgnoreCase))
                ?? Lang.Languages.FirstOrDefault(l => l == Lang.Current);

            var noteLabel = new Label
            {
                Text = Lang.Current.GetText("The language is used after a restart."),
                Location = new Point(20, 58),
                AutoSize = true
            };
            var okButton = new Button
            {
                Text = Lang.Current.GetText("OK"),
                Location = new Point(170, 100),
                Size = new Size(80, 26)
            };
            okButton.Click += OkButton_Click;
            var cancelButton = new Button
            {
                Text = Lang.Current.GetText("Cancel"),
                Location = new Point(260, 100),
                Size = new Size(80, 26)
            };
            cancelButton.Click += (sender, e) => Close();

            Controls.AddRange(new Control[] { languageLabel, languageBox, noteLabel, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        private void OkButton_Click(object sender, System.EventArgs e)
        {
            if (languageBox.SelectedItem is Language language)
            {
                Settings.Default.Set(Lang.SettingName, language.Code);
                Settings.Default.Save();
            }
            Close();
        }
    }
}

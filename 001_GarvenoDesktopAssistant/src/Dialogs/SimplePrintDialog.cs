using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Garveno.Client;

namespace Garveno.DesktopAssistant.Dialogs
{
    /// <summary>
    /// Shows a print task's settings (printer, paper size, orientation, colour, copies) for the user
    /// to change; Print writes them back to PrintSettings and raises Print.
    /// </summary>
    public class SimplePrintDialog : Form
    {
        private readonly ComboBox printerBox;
        private readonly ComboBox paperSizeBox;
        private readonly ComboBox orientationBox;
        private readonly ComboBox colorBox;
        private readonly NumericUpDown copiesBox;

        public event EventHandler Print;

        public PrintSettings PrintSettings { get; set; }

        public string PrintName { get; set; }

        public SimplePrintDialog()
        {
            Icon = Properties.Resources.app;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 240);

            printerBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
            try
            {
                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    printerBox.Items.Add(printer);
                }
            }
            catch (Exception ex)
            {
                Log.Default.Exception(ex);
            }
            paperSizeBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
            paperSizeBox.Items.AddRange(new object[] { "A4", "A5", "Letter" });
            orientationBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            orientationBox.Items.AddRange(Enum.GetNames(typeof(PaperOrientation)).Select(Lang.Current.GetText).ToArray());
            colorBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            colorBox.Items.AddRange(Enum.GetNames(typeof(PrintColorType)).Select(Lang.Current.GetText).ToArray());
            copiesBox = new NumericUpDown { Minimum = 1, Maximum = 999 };

            AddRow(0, "Printer", printerBox);
            AddRow(1, "Paper Size", paperSizeBox);
            AddRow(2, "Orientation", orientationBox);
            AddRow(3, "Color", colorBox);
            AddRow(4, "Copies", copiesBox);

            var printButton = new Button
            {
                Text = Lang.Current.GetText("Print"),
                Location = new Point(190, 200),
                Size = new Size(80, 26)
            };
            printButton.Click += PrintButton_Click;
            var cancelButton = new Button
            {
                Text = Lang.Current.GetText("Cancel"),
                Location = new Point(280, 200),
                Size = new Size(80, 26)
            };
            cancelButton.Click += (sender, e) => Close();
            Controls.AddRange(new Control[] { printButton, cancelButton });
            AcceptButton = printButton;
            CancelButton = cancelButton;
        }

        private void AddRow(int row, string name, Control control)
        {
            Controls.Add(new Label
            {
                Text = Lang.Current.GetText(name),
                Location = new Point(20, 23 + row * 34),
                AutoSize = true
            });
            control.Location = new Point(140, 20 + row * 34);
            control.Size = new Size(220, 24);
            Controls.Add(control);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Text = Lang.Current.GetText("Print") + (string.IsNullOrEmpty(PrintName) ? string.Empty : " - " + PrintName);
            if (PrintSettings != null)
            {
                printerBox.Text = PrintSettings.PrinterName ?? string.Empty;
                paperSizeBox.Text = PrintSettings.PaperSize ?? string.Empty;
                orientationBox.SelectedIndex = (int)PrintSettings.Orientation;
                colorBox.SelectedIndex = (int)PrintSettings.ColorType;
                copiesBox.Value = Math.Max(1, Math.Min(999, PrintSettings.Copies));
            }
        }

        private void PrintButton_Click(object sender, EventArgs e)
        {
            if (PrintSettings != null)
            {
                PrintSettings.PrinterName = printerBox.Text;
                PrintSettings.PaperSize = paperSizeBox.Text;
                PrintSettings.Orientation = (PaperOrientation)Math.Max(0, orientationBox.SelectedIndex);
                PrintSettings.ColorType = (PrintColorType)Math.Max(0, colorBox.SelectedIndex);
                PrintSettings.Copies = (int)copiesBox.Value;
            }
            Print?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closes the dialog from any thread.
        /// </summary>
        public void TryClose()
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new Action(Close));
            }
            else
            {
                Close();
            }
        }
    }
}

/*
 * WPF menu control whose command handlers toggle the simulated barcode scan dialog and dismiss the
 * popup, or send a fixed test print job.
 */
using System.Windows.Controls;
using Garveno.ProductionClient.Dialogs;

namespace Garveno.ProductionClient
{

    public partial class MainMenuBox : UserControl
    {
        public MainMenuBox()
        {
            InitializeComponent();
        }

        private void SimulateBarcode_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SimulateBarcodeScanDialog.Toggle();
            // Runs after the toggle, passing this control so the popup holding the menu closes.
            AppStatus.Default.ClosePopup(this);
        }

        private void Test_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {

            // The print call runs on its own thread, so the command handler returns without
            // waiting for printing to finish.
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                PrintHelper.Default.Print("QCTag", "MK0000436723");
            });
            t.Start();

        }
    }
}

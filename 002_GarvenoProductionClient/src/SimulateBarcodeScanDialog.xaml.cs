using System.Windows;
using System.Windows.Input;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// A small window that hands a typed barcode to the barcode monitors as if it had been
    /// scanned, for working without a scanner. Toggle opens it or closes the open one.
    /// </summary>
    public partial class SimulateBarcodeScanDialog : Window
    {
        private static SimulateBarcodeScanDialog current;

        public static readonly DependencyProperty BarcodeProperty = DependencyProperty.Register(nameof(Barcode), typeof(string), typeof(SimulateBarcodeScanDialog));

        public SimulateBarcodeScanDialog()
        {
            InitializeComponent();
        }

        public string Barcode
        {
            get => (string)GetValue(BarcodeProperty);
            set => SetValue(BarcodeProperty, value);
        }

        public static void Toggle()
        {
            if (current != null)
            {
                current.Close();
                return;
            }
            current = new SimulateBarcodeScanDialog { Owner = Application.Current.MainWindow };
            current.Closed += (s, e) => current = null;
            current.Show();
        }

        private void Scan_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !string.IsNullOrEmpty(Barcode);
        }

        private void Scan_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            BarcodeHelper.OnBarcodeInput(Barcode);
            Barcode = null;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}

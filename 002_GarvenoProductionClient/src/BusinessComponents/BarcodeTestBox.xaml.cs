/*
 * A WPF user control that listens for barcode scans while it is loaded and publishes what it
 * learns through bindable dependency properties. Loading hands OnBarcodeInput to BarcodeHelper,
 * and unloading removes it again. Each scan sets Barcode and Length, then splits off a prefix. The
 * prefix is used to look up the production station that owns a tool with that code. The remaining
 * code is classified into ContentType.
 */
using Garveno.ProductionClient.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// Interaction logic for BarcodeTestBox.xaml
    /// </summary>
    public partial class BarcodeTestBox : UserControl
    {

        public static readonly DependencyProperty PrefixProperty =
            DependencyProperty.Register(nameof(Prefix), typeof(string), typeof(BarcodeTestBox));
        public static readonly DependencyProperty LengthProperty =
            DependencyProperty.Register(nameof(Length), typeof(int), typeof(BarcodeTestBox));
        public static readonly DependencyProperty BarcodeProperty =
            DependencyProperty.Register(nameof(Barcode), typeof(string), typeof(BarcodeTestBox));

        public static readonly DependencyProperty ProductionStationProperty 
            = DependencyProperty.Register(nameof(ProductionStation), typeof(ProductionUnit), typeof(BarcodeTestBox));

        public static readonly DependencyProperty ContentTypeProperty
            = DependencyProperty.Register(nameof(ContentType), typeof(string), typeof(BarcodeTestBox));
        


        public BarcodeTestBox()
        {
            InitializeComponent();
            // The handler is attached on Loaded and detached on Unloaded rather than in the
            // constructor, so it is held by BarcodeHelper only while the control is in the visual
            // tree.
            Loaded += BarcodeTestBox_Loaded;
            Unloaded += BarcodeTestBox_Unloaded;
        }

        public string Prefix
        {
            get => (string)GetValue(PrefixProperty);
            set => SetValue(PrefixProperty, value);
        }
        public int Length
        {
            get => (int)GetValue(LengthProperty);
            set => SetValue(LengthProperty, value);
        }
        public string Barcode
        {
            get => (string)GetValue(BarcodeProperty);
            set => SetValue(BarcodeProperty, value);
        }
        public ProductionUnit ProductionStation
        {
            get => (ProductionUnit)GetValue(ProductionStationProperty);
            set => SetValue(ProductionStationProperty, value);
        }
        public string ContentType
        {
            get => (string)GetValue(ContentTypeProperty);
            set => SetValue(ContentTypeProperty, value);
        }


        private void BarcodeTestBox_Unloaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.UnregisterBarcodeMonitor(OnBarcodeInput);
        }

        private void BarcodeTestBox_Loaded(object sender, RoutedEventArgs e)
        {
            BarcodeHelper.RegisterBarcodeMonitor(OnBarcodeInput, false);
        }

        /// <summary>
        /// Returns true when a non-null scan was applied and false for null. Dependency properties
        /// must be set on the control's dispatcher thread, so calls arriving from another thread
        /// re-enter this method there.
        /// </summary>
        private bool OnBarcodeInput(string barcode)
        {
            if (!CheckAccess())
            {
                // Invoke blocks until the Background-priority call runs and hands back its bool
                // boxed as an object; any non-bool result falls through to return false.
                object invokeResult = Dispatcher.Invoke(new Func<string, bool>(OnBarcodeInput),
                    System.Windows.Threading.DispatcherPriority.Background, barcode);
                if (invokeResult is bool result)
                    return result;
                
            }
            else if (barcode != null)
            {
                Barcode = barcode;
                Length = barcode.Length;

                string code = BarcodeHelper.ParseBarcodeWithPrefix(barcode, out string prefix);

                if (!string.IsNullOrEmpty(prefix))
                {
                    Prefix = prefix;
                    // Tool codes are compared ignoring case; the first station with any matching
                    // tool is taken, or null when none matches.
                    ProductionStation = BusinessContent.Default.ProductionStations.FirstOrDefault(ps => ps.Tools.Any(t => string.Equals(t.ToolCode, prefix, StringComparison.OrdinalIgnoreCase)));
                }
                else
                {
                    // Clearing both stops the previous scan's prefix and station from staying
                    // beside a new barcode that has no prefix.
                    Prefix = null;
                    ProductionStation = null;
                }
                // A null result from AnalyzeBarcodeType is shown as "Other".
                ContentType = BusinessContent.Default.AnalyzeBarcodeType(code) ?? "Other";
                return true;
            }
            return false;
        }
    }
}

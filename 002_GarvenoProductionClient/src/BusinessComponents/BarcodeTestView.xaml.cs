/*
 * Code-behind for a WPF user control that only loads its XAML-defined content in the constructor.
 */
using System.Windows.Controls;

namespace Garveno.ProductionClient.BusinessComponents
{
    /// <summary>
    /// Interaction logic for BarcodeTestView.xaml
    /// </summary>
    public partial class BarcodeTestView : UserControl
    {

        public BarcodeTestView()
        {
            InitializeComponent();
        }

    }
}

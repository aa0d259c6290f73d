/*
 * Asks how many of the order's oldest finished products go into the batch to pack, and whether
 * first pieces count. The caller sets BatchSize (the size saved for the material), shows the
 * dialog and, on a true result, reads BatchSize and WithFirstPiece back.
 */
using System.Windows;
using System.Windows.Input;

namespace Garveno.ProductionClient.Dialogs
{
    /// <summary>
    /// SelectBatchToPackingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SelectBatchToPackingDialog : Window
    {
        public static readonly DependencyProperty BatchSizeProperty = DependencyProperty.Register(
            nameof(BatchSize),
            typeof(int),
            typeof(SelectBatchToPackingDialog));

        public static readonly DependencyProperty WithFirstPieceProperty = DependencyProperty.Register(
            nameof(WithFirstPiece),
            typeof(bool),
            typeof(SelectBatchToPackingDialog));

        public SelectBatchToPackingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Number of products to select; zero or less selects all of them.
        /// </summary>
        public int BatchSize
        {
            get { return (int)GetValue(BatchSizeProperty); }
            set { SetValue(BatchSizeProperty, value); }
        }

        /// <summary>
        /// Whether first pieces may be part of the batch.
        /// </summary>
        public bool WithFirstPiece
        {
            get { return (bool)GetValue(WithFirstPieceProperty); }
            set { SetValue(WithFirstPieceProperty, value); }
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void DialogCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

/*
 * Lets the operator choose how many units of a material go into one box, within the range above
 * zero up to MaxQuantity. The caller sets Material and MaxQuantity, and optionally a starting
 * Quantity, before showing the dialog. The plus and minus commands step Quantity by one inside
 * those bounds. OK checks both limits and closes with DialogResult true only when they hold, so
 * the caller reads Quantity after a true result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.Client;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Dialogs
{
    /// <summary>
    /// MaterialBoxingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialBoxingDialog : Window
    {
        #region Dependency Properties

        public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(
            nameof(Material), 
            typeof(Material),
            typeof(MaterialBoxingDialog));

        /// <summary>
        /// Upper bound shared by the OK check and the plus button; it is 0 unless the caller sets
        /// it, in which case every positive quantity is rejected.
        /// </summary>
        public static readonly DependencyProperty MaxQuantityProperty = DependencyProperty.Register(
            nameof(MaxQuantity),
            typeof(double),
            typeof(MaterialBoxingDialog));

        public static readonly DependencyProperty QuantityProperty = DependencyProperty.Register(
            nameof(Quantity),
            typeof(double),
            typeof(MaterialBoxingDialog));

        #endregion Dependency Properties

        public MaterialBoxingDialog()
        {
            InitializeComponent();
        }

        public Material Material
        {
            get { return (Material)GetValue(MaterialProperty); }
            set { SetValue(MaterialProperty, value); }
        }

        public double MaxQuantity
        {
            get { return (double)GetValue(MaxQuantityProperty); }
            set { SetValue(MaxQuantityProperty, value); }
        }

        public double Quantity
        {
            get { return (double)GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Checks run in this order and an error leaves the dialog open; with MaxQuantity 10, a
            // Quantity of 12 is rejected as exceeded, 0 is rejected as not positive, and 7 is
            // accepted.
            if (Quantity > MaxQuantity)
            {
                MessageDialog.Error("Quantity Exceeded.");
            }
            else if (Quantity <= 0)
            {
                MessageDialog.Error("The quantity of box must be greater than zero.");
            }
            else
            {
                DialogResult = true;
                Close();
            }
        }

        private void DialogCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void CalculatorSubtract_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Clamps at zero, so 0.5 minus one gives 0, not -0.5.
            Quantity = Math.Max(0, Quantity - 1);
        }

        private void CalculatorAddition_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Clamps at MaxQuantity, so with a maximum of 10 a value of 9.5 plus one gives 10.
            Quantity = Math.Min(MaxQuantity, Quantity + 1);
        }
    }
}

/*
 * Shows an element when an int is positive and hides it with InvisibleBehavior otherwise, with
 * IsReversal swapping the two outcomes. The int comes from the bound value, else from the
 * converter parameter; if neither is an int, the result is the same as for zero.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// 0보다 많으면 Visible, 같거나 작으면 InvisibleBehavior
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class IntToVisibilityConverter : IValueConverter
    {
        public IntToVisibilityConverter()
        {
            InvisibleBehavior = Visibility.Collapsed;
        }

        public bool IsReversal { get; set; }
        public Visibility InvisibleBehavior { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                int val = (int)value;
                // The comparison is strict, so 0 and negatives count as off: without reversal 3
                // gives Visible, while 0 or -2 give InvisibleBehavior.
                if (val > 0)
                {
                    return IsReversal ? InvisibleBehavior : Visibility.Visible;
                }
                else
                {
                    return IsReversal ? Visibility.Visible : InvisibleBehavior;
                }
            }

            // The parameter is read only when the value is not a boxed int, for example when it is
            // null or a long.
            if (parameter is int)
            {
                int val = (int)parameter;
                if (val > 0)
                {
                    return IsReversal ? InvisibleBehavior : Visibility.Visible;
                }
                else
                {
                    return IsReversal ? Visibility.Visible : InvisibleBehavior;
                }
            }

            // Neither the value nor the parameter is an int, so this is the zero case.
            return IsReversal ? Visibility.Visible : InvisibleBehavior;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; writing back through a TwoWay binding throws.
            throw new NotImplementedException();
        }
    }
}

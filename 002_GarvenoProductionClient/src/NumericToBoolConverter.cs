/*
 * Compares a numeric bound value with a threshold taken from the converter parameter and returns
 * whether it is greater, or smaller when IsReverse is set. The threshold may be an int, a double
 * or a numeric string; anything else leaves it at 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// NumericToBoolConverter : 크면 True, 작으면 False.
    /// (int, double만 가능)
    /// </summary>
    public class NumericToBoolConverter : IValueConverter
    {
        public bool IsReverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Stays 0 when the parameter is missing or of another type, and TryParse also writes 0
            // when the text does not parse.
            double threshold = 0.0;

            if (parameter is int)
            {
                threshold = (int)parameter;
            }
            else if (parameter is double)
            {
                threshold = (double)parameter;
            }
            else
            {
                string thresholdText = parameter as string;
                if (thresholdText != null)
                {
                    // The parameter is written in XAML, so it is parsed with the invariant culture.
                    double.TryParse(thresholdText, NumberStyles.Float, CultureInfo.InvariantCulture, out threshold);
                }
            }

            double number;
            // Only boxed double and int are accepted; a float, decimal, long or null value throws
            // InvalidCastException.
            if (value is double)
            {
                number = (double)value;
            }
            else if (value is int)
            {
                number = (int)value;
            }
            else
            {
                throw new InvalidCastException();
            }

            // Both comparisons are strict, so a value equal to the threshold is false either way:
            // value 5 with parameter "5" gives false with and without IsReverse.
            if (IsReverse)
            {
                return number < threshold;
            }
            return number > threshold;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

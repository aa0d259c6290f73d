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
            // The threshold comes from the parameter: an int, a double or a parsed string. When it
            // is missing or cannot be parsed it stays 0.
            double leftVal = 0.0;

            if (parameter is int)
            {
                int intLeftVal = (int)parameter;
                leftVal = intLeftVal;
            }
            else if (parameter is double)
            {
                double douleLeftVal = (double)parameter;
                leftVal = douleLeftVal;
            }
            else
            {
                string stringLeftVal = parameter as string;
                if (stringLeftVal != null)
                {
                    // The parameter is written in XAML, so it is parsed with the invariant culture.
                    double.TryParse(stringLeftVal, NumberStyles.Float, CultureInfo.InvariantCulture, out leftVal);
                }
            }

            double rightVal;
            if (value is double)
            {
                double doubleVal = (double)value;
                rightVal = doubleVal;
            }
            else if (value is int)
            {
                int intVal = (int)value;
                rightVal = intVal;
            }
            else
            {
                // Any value other than int or double, including null, throws instead of returning
                // a result.
                throw new InvalidCastException();
            }

            // Both comparisons are strict, so a value equal to the threshold is always false. For
            // example, with threshold 5, 5 gives false in both modes.
            if (IsReverse)
            {
                return rightVal < leftVal;
            }
            return rightVal > leftVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Maps a bool binding value to a WPF Visibility and back, with IsReversal flipping the sense and
 * InvisibleBehavior choosing how the off state looks. Convert treats any non-bool value as false
 * before reversal. ConvertBack turns Visible into true (false when reversed), and falls back to
 * the converter parameter when the value is not a Visibility.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// BooleanToVisibilityConverter 참고
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Defaults to Collapsed; setting Hidden keeps the element's layout space while it is not
        /// shown.
        /// </summary>
        public Visibility InvisibleBehavior { get; set; } = Visibility.Collapsed;
        public bool IsReversal { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool switchValue = (bool)value;
                if (this.IsReversal)
                {
                    // Reversal is applied before the choice below, so true with IsReversal gives
                    // InvisibleBehavior and false gives Visible.
                    switchValue = !switchValue;
                }

                return switchValue ? Visibility.Visible : this.InvisibleBehavior;
            }
            else
            {
                // A non-bool input, including null, acts as false before reversal: the plain
                // converter gives InvisibleBehavior and the reversed one gives Visible.
                return this.IsReversal ? Visibility.Visible : this.InvisibleBehavior;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility)
            {
                Visibility visibility = (Visibility)value;
                if (visibility == Visibility.Visible)
                {
                    return IsReversal ? false : true;
                }
                else
                {
                    return IsReversal ? true : false;
                }
            }

            // The parameter is read only when the value is not a Visibility, and it uses the same
            // mapping.
            if (parameter is Visibility)
            {
                Visibility visibility = (Visibility)parameter;
                if (visibility == Visibility.Visible)
                {
                    return IsReversal ? false : true;
                }
                else
                {
                    return IsReversal ? true : false;
                }
            }
            // When neither the value nor the parameter is a Visibility, the result is false
            // whatever IsReversal is.
            return false;
        }
    }
}

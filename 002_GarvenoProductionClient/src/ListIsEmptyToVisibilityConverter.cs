/*
 * Turns any IEnumerable into a Visibility: a non-empty sequence is Visible, an empty one gets
 * InvisibleBehavior, and IsReversal swaps these. A value that is not enumerable, including null,
 * is treated like an empty sequence.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// IsReversal == false일때, List가 empty면 InvisibleBehavior, count > 0 면 Visibile.
    /// IsReversal == true일때, List가 empty면 visible, count > 0 면 InvisibleBehavior.
    /// </summary>
    [ValueConversion(typeof(IEnumerable), typeof(Visibility))]
    public class ListIsEmptyToVisibilityConverter : IValueConverter
    {
        public ListIsEmptyToVisibilityConverter()
        {
            InvisibleBehavior = Visibility.Collapsed;
        }

        public bool IsReversal { get; set; }
        public Visibility InvisibleBehavior { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IEnumerable valueEnumerable = value as IEnumerable;
            if (valueEnumerable != null)
            {
                // Only the first element is requested, so emptiness is found without walking the
                // sequence; a string is IEnumerable too, so "" counts as empty.
                bool isEmpty = !valueEnumerable.GetEnumerator().MoveNext();
                if (IsReversal)
                {
                    // After this flip, isEmpty means "hide" rather than literally empty.
                    isEmpty = !isEmpty;
                }

                return isEmpty ? InvisibleBehavior : Visibility.Visible;
            }

            // The result is the same as for an empty sequence: InvisibleBehavior normally, Visible
            // when reversed.
            return IsReversal ? Visibility.Visible : InvisibleBehavior;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

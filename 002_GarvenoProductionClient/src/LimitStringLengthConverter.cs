/*
 * Shortens a string for display through StringHelper.LimitStringLength, passing MaxLength and
 * SingleLine unchanged. The text comes from the bound value or, if that is not a string, from the
 * converter parameter; otherwise the result is null.
 */
using System;
using System.Windows.Data;

namespace Garveno.ProductionClient
{
    [ValueConversion(typeof(string), typeof(string))]
    public class LimitStringLengthConverter : IValueConverter
    {
        /// <summary>
        /// A limit of 10 applies whenever the XAML does not set MaxLength.
        /// </summary>
        public int MaxLength { get; set; } = 10;
        public bool SingleLine { get; set; } = false;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string sourceText = value as string;
            if (sourceText != null)
            {
                return Garveno.Client.StringHelper.LimitStringLength(sourceText, MaxLength, SingleLine);
            }

            // Used only when the bound value is not a string, for example when it is null.
            sourceText = parameter as string;
            if (sourceText != null)
            {
                return Garveno.Client.StringHelper.LimitStringLength(sourceText, MaxLength, SingleLine);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; writing back throws.
            throw new NotImplementedException();
        }
    }
}

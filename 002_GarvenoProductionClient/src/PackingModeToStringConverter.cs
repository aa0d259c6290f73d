/*
 * Displays a PackingMode as display text from Lang.Current.GetText: a PackingMode value is used
 * first, then a PackingMode converter parameter, and anything else falls back to its own ToString
 * or null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient;
using Garveno.Client;

namespace Garveno.ProductionClient
{
    [ValueConversion(typeof(PackingMode), typeof(string))]
    public class PackingModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PackingMode mode)
            {
                return ToString(mode);
            }
            else if (parameter is PackingMode parameterMode)
            {
                return ToString(parameterMode);
            }
            else
            {
                return value == null ? null : value.ToString();
            }
        }

        /// <summary>
        /// Only Automatic gets "Auto Boxing"; every other value, including an undefined cast such
        /// as (PackingMode)5, gets "Manual Boxing".
        /// </summary>
        private object ToString(PackingMode p)
        {
            if(p == PackingMode.Automatic)
            {
                return Lang.Current.GetText("Auto Boxing");
            }
            else
            {
                return Lang.Current.GetText("Manual Boxing");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

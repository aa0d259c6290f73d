/*
 * Reads an int setting whose name comes from the bound value or else from the converter parameter,
 * using DefaultValue as the fallback and returning it when there is no name. ConvertBack saves an
 * edited int under the parameter's name.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Garveno.Client;

namespace Garveno.ProductionClient
{
    public class SettingIntConverter : IValueConverter
    {
        /// <summary>
        /// Passed to GetInt as the fallback and returned as is when no setting name is given.
        /// </summary>
        public int DefaultValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string settingName = value as string;
            if (settingName != null)
            {
                // Here the bound value is the setting's name, not its number.
                return Settings.Default.GetInt(settingName, this.DefaultValue);
            }

            settingName = parameter as string;
            if (settingName != null)
            {
                return Settings.Default.GetInt(settingName, this.DefaultValue);
            }

            return this.DefaultValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stores the edited value under the setting name and returns the stored setting.
            string settingName = parameter as string;
            // Writing back needs the name in the parameter, because the bound value is now the
            // edited int.
            if ((settingName != null) && (value is int))
            {
                int intValue = (int)value;
                Settings.Default.Set(settingName, intValue);
                return Settings.Default.GetInt(settingName, intValue);
            }

            // Without a string parameter and an int value, nothing is saved and the value passes
            // through unchanged.
            return value;
        }
    }
}

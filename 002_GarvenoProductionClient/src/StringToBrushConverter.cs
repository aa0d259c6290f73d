/*
 * Turns a color string into a SolidColorBrush with WPF's ColorConverter, using the parameter
 * whenever the value is not a string.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Garveno.ProductionClient
{
	[ValueConversion(sourceType: typeof(string), targetType: typeof(Brush))]
	public class StringToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var valueString = value as string;
			if (valueString != null)
			{
				// Accepts named colors and hex forms such as "#ff0000"; a string it cannot parse
				// makes ConvertFromString throw instead of returning null.
				var convertedFromString = ColorConverter.ConvertFromString(valueString);
				if (convertedFromString is Color)
				{
					var color = (Color)convertedFromString;
					return new SolidColorBrush(color);
				}
			}
			else
			{
				var parameterString = parameter as string;
				if (parameterString != null)
				{
					var convertedFromString = ColorConverter.ConvertFromString(parameterString);
					if (convertedFromString is Color)
					{
						var color = (Color)convertedFromString;
						return new SolidColorBrush(color);
					}
				}
			}

			// Null when neither value nor parameter is a string.
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotImplementedException(); }
	}
}

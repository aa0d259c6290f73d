/*
 * Converts a TimeSpan to its total milliseconds and back, falling back to the parameter when the
 * value has the wrong type.
 */
using System;
using System.Windows.Data;

namespace Garveno.ProductionClient
{
	/// <summary>时间转双精度浮点（到毫秒）</summary>
	[ValueConversion(sourceType: typeof(TimeSpan), targetType: typeof(double))]
	public class TimeSpanToDoubleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is TimeSpan)
			{
				var time = (TimeSpan)value;
				// 1.5 seconds becomes 1500.0; NaN is returned when neither argument is a TimeSpan.
				return time.TotalMilliseconds;
			}

			if (parameter is TimeSpan)
			{
				return ((TimeSpan)parameter).TotalMilliseconds;
			}

			return Double.NaN;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is double)
			{
				double milliseconds = (double)value;
				// A NaN value does not fall back to the parameter; both NaN and unusable input
				// give TimeSpan.Zero.
				if (!Double.IsNaN(milliseconds))
				{
					return TimeSpan.FromMilliseconds(milliseconds);
				}
			}
			else if (parameter is double)
			{
				double milliseconds = (double)parameter;
				if (!Double.IsNaN(milliseconds))
				{
					return TimeSpan.FromMilliseconds(milliseconds);
				}
			}
			return TimeSpan.Zero;
		}
	}
}

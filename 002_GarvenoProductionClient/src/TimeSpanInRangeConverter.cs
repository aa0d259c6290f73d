/*
 * Tests whether a TimeSpan lies within the inclusive Start–End range, with an unset bound left
 * open; IsReverse negates the result.
 */
using System;
using System.Windows.Data;

namespace Garveno.ProductionClient
{
	public class TimeSpanInRangeConverter : IValueConverter
	{
		public TimeSpan? Start { get; set; }
		public TimeSpan? End { get; set; }
		public bool IsReverse { get; set; }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool result;
			var ts = value as TimeSpan?;
			if (ts != null)
			{
				// E.g. with Start 08:00 and End 17:00, a value of 17:00 gives true; a non-TimeSpan
				// value gives false before any reversal.
				result = (Start == null || Start <= ts)
					&& (End == null || End >= ts);
			}
			else
			{
				result = false;
			}

			return IsReverse ? !result : result;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotImplementedException(); }
	}
}

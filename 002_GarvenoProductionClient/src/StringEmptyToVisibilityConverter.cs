/*
 * Turns a string into a Visibility: non-empty shows, empty hides with InvisibleBehavior (Collapsed
 * by default), and IsReversal swaps the two.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Garveno.ProductionClient
{
	[ValueConversion(sourceType: typeof(string), targetType: typeof(Visibility))]
	public class StringEmptyToVisibilityConverter : IValueConverter
	{
		public StringEmptyToVisibilityConverter()
		{
			InvisibleBehavior = Visibility.Collapsed;
		}

		/// <summary>值为空字符串时的可见性</summary>
		public Visibility InvisibleBehavior { get; set; }

		/// <summary>是否反相</summary>
		public bool IsReversal { get; set; }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null or non-string value falls back to the parameter; since text is non-null here,
			// IsNullOrEmpty only tests for an empty string.
			var text = value as string;
			if (text != null)
			{
				if (IsReversal)
				{
					return string.IsNullOrEmpty(text) ? Visibility.Visible : InvisibleBehavior;
				}
				return string.IsNullOrEmpty(text) ? InvisibleBehavior : Visibility.Visible;
			}

			var parameterText = parameter as string;
			if (parameterText != null)
			{
				if (IsReversal)
				{
					return string.IsNullOrEmpty(parameterText) ? Visibility.Visible : InvisibleBehavior;
				}
				return string.IsNullOrEmpty(parameterText) ? InvisibleBehavior : Visibility.Visible;
			}

			// When neither value nor parameter is a string, the result is InvisibleBehavior even
			// with IsReversal set.
			return InvisibleBehavior;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotImplementedException(); }
	}
}

/*
 * Maps a status name to a brush for bindings, looking it up case-insensitively in a fixed table of
 * hex colors. When the bound value is null, the converter parameter is looked up instead. An
 * unknown status, or one that ParseColor yields no color for, falls to DefaultValue. With
 * IsForeground set, the result is whatever ColorHelper.GetForeground returns for the chosen
 * color's RGB, rather than a brush of that color.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Garveno.ProductionClient
{
	public class StatusToBrushConverter : IValueConverter
	{
		/// <summary>
		/// OrdinalIgnoreCase means "paused" and "PAUSED" both find the Paused entry; several
		/// statuses share a color.
		/// </summary>
		private static readonly Dictionary<string, string> StatusBackgroundColors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "Standby",     "#ffffff" },
			{ "New",         "#ffffff" },
			{ "Confirmed",   "#007bff" },
			{ "Processing",  "#28a745" },
			{ "InProduction","#28a745" },
			{ "Finished",    "#343a40" },
			{ "Paused",      "#ffc107" },
			{ "Cancelled",   "#6c757d" },
			{ "Current",     "#007bff" },
			{ "Inactive",    "#343a40" },
			{ "OffShelf",    "#4DD0E1" },
			{ "Sent",        "#4DB6AC" },
			{ "Received",    "#9575CD" },
			{ "Counting",    "#C5CAE9" },
			{ "Lost",        "#ef9a9a" },
			{ "InTransit",   "#D1C4E9" },
			{ "Loaded",      "#90CAF9" },
			{ "Unloaded",    "#D7CCC8" },
			{ "Passed",      "#4CAF50" },
			{ "Rejected",    "#f44336" },
			{ "Doubt",       "#A1887F" },
			{ "System",      "#C5CAE9" },
			{ "Manual",      "#ECEFF1" },
			{ "InStock",     "#4CAF50" }, { "OutStock", "#f44336" },
			{ "Failed",      "#f44336" },
		};

		public SolidColorBrush DefaultValue { get; set; }

		public bool IsForeground { get; set; }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string statusName;
			string colorCode;

			if (value != null)
			{
				// A non-null value that is not in the table does not fall back to the parameter;
				// it goes straight to the default handling below.
				statusName = value.ToString();
				if (StatusBackgroundColors.TryGetValue(statusName, out colorCode))
				{
					var color = ColorHelper.ParseColor(colorCode, true);
					if (color != null)
					{
						if (IsForeground)
						{
							var clr = color.GetValueOrDefault();
							return ColorHelper.GetForeground(clr.R, clr.G, clr.B);
						}
						return new SolidColorBrush(color.GetValueOrDefault());
					}
				}
			}
			else if (parameter != null)
			{
				statusName = parameter.ToString();
				if (StatusBackgroundColors.TryGetValue(statusName, out colorCode))
				{
					var color = ColorHelper.ParseColor(colorCode, true);
					if (color != null)
					{
						if (IsForeground)
						{
							var clr = color.GetValueOrDefault();
							return ColorHelper.GetForeground(clr.R, clr.G, clr.B);
						}
						return new SolidColorBrush(color.GetValueOrDefault());
					}
				}
			}

			// The foreground fallback is derived from DefaultValue's color, or is a black brush
			// when DefaultValue is unset.
			if (IsForeground)
			{
				var color = DefaultValue?.Color;
				if (color != null)
				{
					var clr = color.GetValueOrDefault();
					return ColorHelper.GetForeground(clr.R, clr.G, clr.B);
				}
				return new SolidColorBrush(Colors.Black);
			}
			// Null when DefaultValue is not set.
			return DefaultValue;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { throw new NotImplementedException(); }
	}
}

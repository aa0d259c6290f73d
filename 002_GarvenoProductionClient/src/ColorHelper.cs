using System;
using System.Windows.Media;

namespace Garveno.ProductionClient
{
	/// <summary>
	/// Colour parsing and a readable text colour for a given background.
	/// </summary>
	public static class ColorHelper
	{
		/// <summary>
		/// Parses "#rgb", "#rrggbb", "#aarrggbb" or a colour name. With silent, text that is not a
		/// colour gives null instead of an exception.
		/// </summary>
		public static Color? ParseColor(string text, bool silent)
		{
			try
			{
				return (Color)ColorConverter.ConvertFromString(text.Trim());
			}
			catch (Exception) when (silent)
			{
				return null;
			}
		}

		/// <summary>
		/// Black text on light backgrounds and white text on dark ones, by perceived brightness.
		/// </summary>
		public static Brush GetForeground(byte r, byte g, byte b)
		{
			var brightness = 0.299 * r + 0.587 * g + 0.114 * b;
			return brightness > 160 ? Brushes.Black : Brushes.White;
		}
	}
}

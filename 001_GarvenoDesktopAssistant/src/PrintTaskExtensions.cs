/*
 * Copies a print task's printer name, orientation and margins onto a PrinterSettings object and
 * its default page settings.
 */
using System;
using System.Drawing.Printing;
using Garveno.DesktopAssistant.Utility;

namespace Garveno.DesktopAssistant
{
	public static class PrintTaskExtensions
	{
		public static void ApplyTo(this PrintTask args, PrinterSettings printerSettings)
		{
			printerSettings.PrinterName = args.PrinterName;
			PageSettings defaultPageSettings = printerSettings.DefaultPageSettings;
			defaultPageSettings.Landscape = args.Orientation == PaperOrientation.Landscape;
			defaultPageSettings.Margins = StringToMargins(args.Margin);
		}

		public static void ApplyFrom(this PrintTask args, PrinterSettings printerSettings)
		{
		}

		/// <summary>
		/// Reads a comma-separated list in CSS order and drops empty entries. One value sets all
		/// sides; two set top/bottom then left/right; three set top, left/right, then bottom. Four
		/// or more set top, right, bottom, left, and any extras are ignored. Example: "10,20" gives
		/// top and bottom 10 and left and right 20, each passed through
		/// UnitConverter.ToHundredthsOfInch. Empty input returns null.
		/// </summary>
		private static Margins StringToMargins(string margin)
		{
			if (string.IsNullOrEmpty(margin))
			{
				return null;
			}
			string[] lengths = margin.Split(new char[]
			{
				','
			}, StringSplitOptions.RemoveEmptyEntries);
			int left, right, top, bottom;
			switch (lengths.Length)
			{
			case 0:
				return null;
			case 1:
				top = right = bottom = left = UnitConverter.ToHundredthsOfInch(lengths[0]);
				break;
			case 2:
				top = bottom = UnitConverter.ToHundredthsOfInch(lengths[0]);
				right = left = UnitConverter.ToHundredthsOfInch(lengths[1]);
				break;
			case 3:
				top = UnitConverter.ToHundredthsOfInch(lengths[0]);
				right = left = UnitConverter.ToHundredthsOfInch(lengths[1]);
				bottom = UnitConverter.ToHundredthsOfInch(lengths[2]);
				break;
			case 4:
			default:
				top = UnitConverter.ToHundredthsOfInch(lengths[0]);
				right = UnitConverter.ToHundredthsOfInch(lengths[1]);
				bottom = UnitConverter.ToHundredthsOfInch(lengths[2]);
				left = UnitConverter.ToHundredthsOfInch(lengths[3]);
				break;
			}
			return new Margins(left, right, top, bottom);
		}
	}
}

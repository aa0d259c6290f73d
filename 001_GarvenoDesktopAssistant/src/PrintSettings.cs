/*
 * Holds the printer choice, page layout, colour, page range and copy count for one print job.
 */
namespace Garveno.DesktopAssistant
{
	public class PrintSettings
	{
		public string PrinterName { get; set; }

		public bool PrintBackground { get; set; }

		public string PaperSize { get; set; }

		public string Margin { get; set; }

		public PrintColorType ColorType { get; set; }

		public PaperOrientation Orientation { get; set; }

		public int FromPage { get; set; }

		public int ToPage { get; set; }

		public int Copies { get; set; }
    }
}

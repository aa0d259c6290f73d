/*
 * Carries a barcode string as event data that handlers can mark as handled.
 */
using System.ComponentModel;

namespace Garveno.ProductionClient
{
	public class BarcodeEventArgs : HandledEventArgs
	{
		public BarcodeEventArgs(string barCode)
		{
			Barcode = barCode;
		}

		public string Barcode { get; private set; }
	}
}

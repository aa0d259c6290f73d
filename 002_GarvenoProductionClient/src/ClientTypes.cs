/*
 * Declares the client's barcode and notification event delegate signatures, and enumerations for
 * the client work mode and pixel snapping.
 */
namespace Garveno.ProductionClient
{
    public delegate void BarcodeEventHandler(object sender, BarcodeEventArgs e);

    public delegate void NotificationEventHandler(object sender, NotificationEventArgs e);

    public enum ClientWorkMode
    {
        LineProduction = 0,
        WorkStationProduction = 1,
        Repair = 2,
        Disassemble = 3,
    }

    public enum PixelSnapType
    {
        None = 0,
        Closest = 1,
        TopLeft = 2,
    }
}

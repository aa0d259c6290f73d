namespace Garveno.ProductionClient
{
    /// <summary>
    /// Fixed values shared by the program.
    /// </summary>
    public static class Constants
    {
        /// <summary>Tool type of a barcode scanner mounted on a production unit.</summary>
        public const string ScannerToolType = "Scanner";
    }
}

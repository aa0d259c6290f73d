namespace Garveno.ProductionClient.Models
{
    /// <summary>
    /// Counts of the materials that a station needs for an order: all of them, those registered
    /// at the station, and those whose quantity is short.
    /// </summary>
    public class StationMaterialsSummary
    {
        public int TotalCount { get; set; }
        public int RegisteredCount { get; set; }
        public int InsufficientCount { get; set; }
    }
}

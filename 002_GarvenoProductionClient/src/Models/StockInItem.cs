namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    /// <summary>
    /// One box on a stock-in document.
    /// </summary>
    public class StockInItem : IEntity, IEntity<int>
    {
        public string MaterialBoxCode { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string Specification { get; set; }
        public double Quantity { get; set; }
    }
}

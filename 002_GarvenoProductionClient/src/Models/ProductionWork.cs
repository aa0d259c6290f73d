namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    /// <summary>
    /// One work report. ProductionUnitId is the unit of the work card, ProductionUnitById the unit
    /// where the operator reported it.
    /// </summary>
    public class ProductionWork : IEntity, IEntity<int>
    {
        public int ProductionUnitId { get; set; }
        public int ProductionUnitById { get; set; }
    }
}

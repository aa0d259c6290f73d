namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    /// <summary>
    /// One work report. ProductionUnitId is the unit of the work card, ProductionUnitById the unit
    /// where the operator reported it.
    /// </summary>
    public class ProductionWork : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public int WorkCardId { get; set; }
        public int ProductionOrderId { get; set; }
        public int ProductionUnitId { get; set; }
        public int ProductionUnitById { get; set; }
        public string ProductTrackingNumber { get; set; }
        public double Quantity { get; set; }
        public ProductQuality Quality { get; set; }
        public DateTime CreateTime { get; set; }
    }
}

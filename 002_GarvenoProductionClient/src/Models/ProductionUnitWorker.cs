namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    /// <summary>
    /// An employee signed on at a production unit.
    /// </summary>
    public class ProductionUnitWorker : IEntity, IEntity<int>
    {
        public string ProductionUnitName { get; set; }
        public string EmployeeNumber { get; set; }
        public string EmployeeName { get; set; }
        public DateTime? OnlineTime { get; set; }
    }
}

namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    /// <summary>
    /// An employee signed on at a production unit.
    /// </summary>
    public class ProductionUnitWorker : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public int ProductionUnitId { get; set; }
        public string ProductionUnitCode { get; set; }
        public string ProductionUnitName { get; set; }
        public int EmployeeId { get; set; }
        public string EmployeeNumber { get; set; }
        public string EmployeeName { get; set; }
        public DateTime? OnlineTime { get; set; }
    }
}

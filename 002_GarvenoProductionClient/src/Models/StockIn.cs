namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    /// <summary>
    /// Stock-in document. Its items are loaded apart through StockInHelper.
    /// </summary>
    public class StockIn : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public StockInReason Reason { get; set; }
        public StockInStatus Status { get; set; }
        public string CreateUserName { get; set; }
        public DateTime CreateTime { get; set; }
    }
}

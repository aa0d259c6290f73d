/*
 * Holds one stock transfer header: its number and reason, its source as a type, an optional id and
 * a number, its status, a description and audit fields.
 */
namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    public class StockTransfer: IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Reason { get; set; }

        public string SourceType { get; set; }
        /// <summary>
        /// SourceId is nullable, so a source can be given by type and number alone, without an id.
        /// </summary>
        public int? SourceId { get; set; }
        public string SourceNumber { get; set; }

        public StockTransferStatus Status { get; set; }

        public string Description { get; set; }

        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime? UpdateTime { get; set; }
        public string CreateUserName { get; set; }
        public string UpdateUserName { get; set; }
    }
}

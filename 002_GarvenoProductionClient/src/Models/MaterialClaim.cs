/*
 * Describes one material claim: its number, status and scope, who received it and when, and the
 * work cards, production orders and production units it covers. The plural unit fields are string
 * arrays of codes and names. They sit beside a single nullable ProductionUnitId with its own code
 * and name, and nothing here relates the two.
 */
namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    public class MaterialClaim: IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public MaterialClaimStatus Status { get; set; }
        public MaterialClaimScope Scope { get; set; }

        public int? ReceiverId { get; set; }
        public string ReceiverNumber { get; set; }
        public string ReceiverName { get; set; }
        public DateTime? ReceiverTime { get; set; }

        public DateTime CreateTime { get; set; }
        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// These arrays start as null, not empty, so callers must check them before iterating.
        /// </summary>
        public string[] WorkCardNumbers { get; set; }
        public string[] ProductionOrderNumbers { get; set; }
        public string[] ProductionUnitCodes { get; set; }
        public string[] ProductionUnitNames { get; set; }

        public int? ProductionUnitId { get; set; }
        public string ProductionUnitCode { get; set; }
        public string ProductionUnitName { get; set; }

        public string CreateBy { get; set; }
        public string UpdateBy { get; set; }
        public string CreateUserName { get; set; }
        public string UpdateUserName { get; set; }

        public string SourceType { get; set; }
        public string SourceTypeName { get; set; }
    }
}

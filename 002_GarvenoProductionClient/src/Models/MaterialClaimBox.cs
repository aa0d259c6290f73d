/*
 * Records one material box within a claim: which material and box, where it is located, the
 * quantity held against the quantity demanded, its status, and whether it went online, when and
 * with how much.
 */
namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    public class MaterialClaimBox :IEntity, IEntity<int>
    {
        public int Id { get; set; }

        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }

        public int MaterialBoxId { get; set; }
        public string MaterialBoxCode { get; set; }

        public string[] WorkCardNumbers { get; set; }
        public string[] ProductionOrderNumbers { get; set; }
        public string[] OperationCodes { get; set; }
        public string[] OperationNames { get; set; }
        public string[] ProductionUnitCodes { get; set; }
        public string[] ProductionUnitNames { get; set; }

        public int? LocationId { get; set; }
        public string LocationCode { get; set; }
        public string LocationName { get; set; }

        /// <summary>
        /// Quantities are doubles, so fractional amounts are allowed. OnlineQuantity and OnlineTime
        /// are nullable and are set separately from IsOnline.
        /// </summary>
        public double Quantity { get; set; }
        public double DemandQuantity { get; set; }
        public MaterialClaimBoxStatus Status { get; set; }

        public bool IsOnline { get; set; }
        public double? OnlineQuantity { get; set; }
        public DateTime? OnlineTime { get; set; }
    }
}

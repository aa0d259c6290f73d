/*
 * Defines a material supplement header, tied to a claim through MaterialClaimNumber, and an item
 * type that describes one material line of a supplement.
 */
namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    public class MaterialSupplement : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string MaterialClaimNumber { get; set; }
        public MaterialSupplementStatus Status { get; set; }

        public string CreateBy { get; set; }
        public string CreateUserName { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public string UpdateUserName { get; set; }
        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// Items is typed object, so its contents have no compile-time type. Code that reads it
        /// must cast or convert it, and nothing here ties it to MaterialSupplementItem.
        /// </summary>
        public object Items { get; set; }

        public int? ProductionUnitId { get; set; }
        public string ProductionUnitCode { get; set; }
        public string ProductionUnitName { get; set; }
    }

    public class MaterialSupplementItem : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        /// <summary>
        /// Links the item to its header by id.
        /// </summary>
        public int MaterialSupplementId { get; set; }

        public int ProductionOrderId { get; set; }
        public string ProductionOrderNumber { get; set; }
        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string Specification { get; set; }

        /// <summary>
        /// Quantity, SelectedQuantity and BoxesCount are independent values, and no code here
        /// derives one from another.
        /// </summary>
        public double Quantity { get; set; }
        public double SelectedQuantity { get; set; }
        public int BoxesCount { get; set; }
    }
}

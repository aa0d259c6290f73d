/*
 * Stores one inspection item configured for a material group. It holds the item's name, a standard
 * value with minimum and maximum bounds, an enabled flag, a sort index and audit fields.
 */
namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    public class MaterialGroupEpiConfig : IEntity, IEntity<int>
    {
        public int Id { get; set; }

        public int MaterialGroupId { get; set; }
        public string MaterialGroupCode { get; set; }
        public string MaterialGroupName { get; set; }

        public string InspectionName { get; set; }
        public string InspectionItem { get; set; }

        /// <summary>
        /// Nothing here checks that MinimumValue is at most StandardValue and StandardValue is at
        /// most MaximumValue. Any ordering depends on whoever sets these values.
        /// </summary>
        public double MaximumValue { get; set; }
        public double MinimumValue { get; set; }
        public double StandardValue { get; set; }
        public bool IsEnabled { get; set; }
        public int SortIndex { get; set; }
        public string Description { get; set; }

        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public DateTime? UpdateTime { get; set; }

        public string CreateUserName { get; set; }
        public string UpdateUserName { get; set; }
    }
}

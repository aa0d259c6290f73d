/*
 * Holds one material return for a production unit, with its number, status, the boxes being
 * returned and audit fields.
 */
namespace Garveno.ProductionClient.Models
{
    using System;
    using System.Collections.Generic;
    using Garveno.Client.Models;

    public class MaterialReturn: IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public MaterialReturnStatus Status { get; set; }
        public int ProductionUnitId { get; set; }
        public string ProductionUnitCode { get; set; }
        public string ProductionUnitName { get; set; }

        /// <summary>
        /// Boxes starts as null, not an empty list, so callers must check it or assign a list
        /// before adding to it.
        /// </summary>
        public List<MaterialReturnBox> Boxes { get; set; }

        public string CreateBy { get; set; }
        public string CreateUserName { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public string UpdateUserName { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}

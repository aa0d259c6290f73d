/*
 * Holds the header of one material scrap record: its number, status, owning production unit, and
 * who created and last updated it. UpdateTime is nullable and CreateTime is not.
 */
namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    public class MaterialScrap: IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Number { get; set; }

        public int ProductionUnitId { get; set; }
        public string ProductionUnitCode { get; set; }
        public string ProductionUnitName { get; set; }

        public MaterialScrapStatus Status { get; set; }

        public string CreateBy { get; set; }
        public string CreateUserName { get; set; }
        public DateTime CreateTime { get; set; }
        public string UpdateBy { get; set; }
        public string UpdateUserName { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}

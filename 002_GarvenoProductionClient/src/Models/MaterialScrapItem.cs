namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    /// <summary>
    /// One scrapped quantity from one box, with its scrap type and subtype.
    /// </summary>
    public class MaterialScrapItem : IEntity, IEntity<int>
    {
        public int TypeId { get; set; }
        public string TypeCode { get; set; }
        public string TypeName { get; set; }
        public int SubtypeId { get; set; }
        public string SubtypeCode { get; set; }
        public string SubtypeName { get; set; }

        public int MaterialBoxId { get; set; }
        public string MaterialBoxCode { get; set; }
        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string Specification { get; set; }

        public double Quantity { get; set; }
        public string TrackingNumber { get; set; }
        public string Description { get; set; }
    }
}

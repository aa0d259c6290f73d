namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    /// <summary>
    /// One box on a return document. BookQuantity is the quantity on record for the box.
    /// </summary>
    public class MaterialReturnBox : IEntity, IEntity<int>
    {
        public int MaterialBoxId { get; set; }
        public string MaterialBoxCode { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string Specification { get; set; }
        public double BookQuantity { get; set; }
        public MaterialReturnBoxStatus Status { get; set; }
    }
}

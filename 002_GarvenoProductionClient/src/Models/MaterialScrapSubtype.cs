namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    public class MaterialScrapSubtype : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}

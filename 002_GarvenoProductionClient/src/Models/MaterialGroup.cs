namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    public class MaterialGroup : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}

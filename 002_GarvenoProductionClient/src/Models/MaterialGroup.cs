namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    public class MaterialGroup : IEntity, IEntity<int>
    {
        public string Name { get; set; }
    }
}

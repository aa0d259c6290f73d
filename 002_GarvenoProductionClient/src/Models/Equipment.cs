namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    /// <summary>
    /// A machine or tool at a production unit. Type is the tool type.
    /// </summary>
    public class Equipment : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }
}

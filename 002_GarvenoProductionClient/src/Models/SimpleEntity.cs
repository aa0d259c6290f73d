namespace Garveno.ProductionClient.Models
{
    public class SimpleEntity
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}

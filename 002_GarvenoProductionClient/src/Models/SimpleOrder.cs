namespace Garveno.ProductionClient.Models
{
    public class SimpleOrder
    {
        public int Id { get; set; }
        public string Number { get; set; }
    }
}

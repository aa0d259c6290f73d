namespace Garveno.ProductionClient.Models
{
    public class SimpleOrder
    {
    }
}

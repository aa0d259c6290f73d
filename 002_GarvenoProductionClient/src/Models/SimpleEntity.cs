namespace Garveno.ProductionClient.Models
{
    public class SimpleEntity
    {
    }
}

/*
 * Records a quantity of a material used, optionally for one product.
 */
namespace Garveno.ProductionClient.Models
{
    public class MaterialUsage
    {
        public int MaterialId { get; set; }
        public int? ProductId { get; set; }
        public double Quantity { get; set; }
    }
}

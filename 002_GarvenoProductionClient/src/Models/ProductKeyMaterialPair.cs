/*
 * Pairs a main product with a key material, both as strings.
 */
namespace Garveno.ProductionClient.Models
{
    public class ProductKeyMaterialPair
    {
        public string MainProduct { get; set; }
        public string KeyMaterial { get; set; }
    }
}

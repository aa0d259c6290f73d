/*
 * Plain data holder that pairs a product's id and tracking number with its finished flag and
 * quality.
 */
namespace Garveno.ProductionClient.Models
{
    public class ProductProcedureStatus
    {
        public int ProductId { get; set; }

        public string TrackingNumber { get; set; }

        public bool IsFinished { get; set; }

        public ProductQuality Quality { get; set; }
    }
}

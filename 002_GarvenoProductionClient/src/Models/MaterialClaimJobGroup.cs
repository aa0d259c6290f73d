/*
 * Groups demand by material. It holds one material's description and unit, its demanded, selected
 * and off-shelf quantities as doubles, and the production orders and units involved as SimpleOrder
 * and SimpleEntity arrays.
 */
namespace Garveno.ProductionClient.Models
{
    public class MaterialClaimJobGroup
    {
        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string Specification { get; set; }
        public double StandardPackageSize { get; set; }
        public string MaterialUnitCode { get; set; }
        public string MaterialUnitName { get; set; }

        public double DemandQuantity { get; set; }
        public double SelectedQuantity { get; set; }
        public double OffShelfQuantity { get; set; }

        public SimpleOrder[] ProductionOrders { get; set; }
        public SimpleEntity[] ProductionUnits { get; set; }
    }
}

namespace Garveno.ProductionClient.Models
{
    using System;

    /// <summary>
    /// One inspection reading (three values) taken on one machine for an inspection item.
    /// </summary>
    public class MaterialGroupEpiLog
    {
        public int ConfigId { get; set; }
        public int EquipmentId { get; set; }
        public int ProductionUnitId { get; set; }
        public int ProductionOrderId { get; set; }
        public int MaterialId { get; set; }
        public MaterialGroupEpiLogType Type { get; set; }
        public int OperatorId { get; set; }
        public DateTime OperationTime { get; set; }
        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public double Value3 { get; set; }
    }
}

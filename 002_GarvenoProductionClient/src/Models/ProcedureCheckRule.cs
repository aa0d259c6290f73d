namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    /// <summary>
    /// A quality check that a procedure asks for.
    /// </summary>
    public class ProcedureCheckRule : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public int ProcedureId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public CheckRuleDataType DataType { get; set; }
        public InspectionMethod InspectionMethod { get; set; }
    }
}

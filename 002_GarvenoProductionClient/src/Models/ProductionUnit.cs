namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    /// <summary>
    /// Error shown for a production unit. Title is null when it is built from a message only.
    /// </summary>
    public class ProductionUnitError
    {
        public ProductionUnitError(string message)
        {
            this.Message = message;
        }

        public ProductionUnitError(string title, string message)
        {
            this.Title = title;
            this.Message = message;
        }

        /// <summary>
        /// Only this constructor sets Level. The others leave it at the enum's default value.
        /// </summary>
        public ProductionUnitError(string title, string message, MessageLevel level)
        {
            this.Title = title;
            this.Message = message;
            this.Level = level;
        }

        public MessageLevel Level { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A finished box output by a line. StockInId and StockInNumber stay null until the box is
    /// stocked in.
    /// </summary>
    public class ProductionOutputBox : IEntity, IEntity<int>
    {
        public int Id { get; set; }

        public int ProductionUnitId { get; set; }
        public string ProductionUnitCode { get; set; }
        public string ProductionUnitName { get; set; }

        public int MaterialId { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialName { get; set; }
        public string MaterialSpecification { get; set; }

        public int MaterialBoxId { get; set; }
        public string MaterialBoxCode { get; set; }

        public double Quantity { get; set; }
        public DateTime OutputTime { get; set; }
        public int? StockInId { get; set; }   
        public string StockInNumber { get; set; }
    }

    /// <summary>
    /// Tool mounted on a production unit. IsEnabled lets it stay listed without being in use.
    /// </summary>
    public class ProductionUnitTool : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        public int ProductionUnitId { get; set; }
        public string ProductionUnitCode { get; set; }
        public string ProductionUnitName { get; set; }
        public int ToolId { get; set; }
        public string ToolCode { get; set; }
        public string ToolName { get; set; }
        public string ToolType { get; set; }
        /// <summary>
        /// Identifier1 and Identifier2 are opaque strings, and their meaning depends on ToolType.
        /// </summary>
        public string Identifier1 { get; set; }
        public string Identifier2 { get; set; }
        public bool IsEnabled { get; set; }
    }
}

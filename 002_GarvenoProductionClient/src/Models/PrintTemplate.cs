namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    /// <summary>
    /// A server print template. Code is the document type; Url is the page rendered for printing.
    /// </summary>
    public class PrintTemplate : IEntity, IEntity<int>
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string PaperSize { get; set; }
    }
}

/*
 * Pairs a SessionSummary with the ProductionUnit that serves as its production line.
 */
namespace Garveno.ProductionClient.Models
{
    using Garveno.Client.Models;

    public class StartLineResult
    {
        public SessionSummary Session { get; set; }
        public ProductionUnit ProductionLine { get; set; }
    }
}

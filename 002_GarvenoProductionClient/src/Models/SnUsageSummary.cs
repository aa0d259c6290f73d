/*
 * Holds one date and its count, as a row of serial number usage statistics.
 */
using System;

namespace Garveno.ProductionClient.Models
{
    /// <summary>
    /// SerialNumber使用的统计信息
    /// </summary>
    public class SnUsageSummary
    {
        public DateTime TheDate { get; set; }
        public int TheCount { get; set; }
    }
}

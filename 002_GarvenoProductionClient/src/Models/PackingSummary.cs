namespace Garveno.ProductionClient.Models
{
    /// <summary>
    /// 装箱的统计数据
    /// </summary>
    public class PackingSummary
    {
        /// <summary>
        /// 已装箱的内箱数量
        /// </summary>
        public int BoxesCount { get; set; }

        /// <summary>
        /// 已打托盘的数量
        /// </summary>
        public int PalletsCount { get; set; }
    }
}

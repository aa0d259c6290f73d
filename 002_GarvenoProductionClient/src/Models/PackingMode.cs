namespace Garveno.ProductionClient.Models
{
    /// <summary>
    /// 装箱模式
    /// </summary>
    public enum PackingMode
    {
        /// <summary>
        /// 自动装箱
        /// </summary>
        Automatic = 0,

        /// <summary>
        /// 手动装箱
        /// </summary>
        Manual = 1
    }
}

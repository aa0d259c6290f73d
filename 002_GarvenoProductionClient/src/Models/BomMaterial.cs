/*
 * Carries one material line of a bill of materials as a plain data holder with no behaviour. It
 * holds the material's identity, code, name and spec, the unit and quantity used, and a standard
 * package size. A set of independent flags marks the material's kind and state. Nothing in the
 * class keeps those flags consistent, so several kind flags can be true together.
 */
namespace Garveno.ProductionClient.Models
{
    /// <summary>
    /// 物料清单用
    /// </summary>
    public class BomMaterial
    {
        /// <summary>
        /// Integer key of the material, kept alongside its text code and name.
        /// </summary>
        public int MaterialId { get; set; }
        /// <summary>物料编号</summary>
        public string MaterialCode { get; set; }
        /// <summary>物料名称</summary>
        public string MaterialName { get; set; }
        /// <summary>规格</summary>
        public string MaterialSpec { get; set; }
        /// <summary>标准包装量，就是一个小包装多少个</summary>
        public double StandardPackageSize { get; set; }
        /// <summary>
        /// Integer key of the unit, kept alongside UnitCode and UnitName.
        /// </summary>
        public int UnitId { get; set; }
        /// <summary>单位代码</summary>
        public string UnitCode { get;set; }
        /// <summary>单位名称</summary>
        public string UnitName { get; set; }
        /// <summary>使用数量</summary>
        public double Quantity { get; set; }
        /// <summary>用于标示是否是关键件，关键件就是显示在正面的信息中的物料</summary>
        public bool IsKeyPart { get; set; }
        /// <summary>小配件</summary>
        public bool IsSmallPiece { get; set; }
        /// <summary>普通物料</summary>
        public bool IsMaterial { get; set; }
        /// <summary>半成品</summary>
        public bool IsSemifinished { get; set; }
        /// <summary>是否停产</summary>
        public bool IsDiscontinued { get; set; }
        /// <summary>过时呆滞品</summary>
        public bool IsObsolete { get; set; }
        /// <summary>委外件</summary>
        public bool IsOutsourced { get; set; }
        /// <summary>是否有效</summary>
        public bool IsEnabled { get; set; }
    }
}

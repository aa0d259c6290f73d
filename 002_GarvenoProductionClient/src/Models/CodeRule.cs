/*
 * Describes a rule for checking an entered barcode: an integer-keyed entity with a code, display
 * name, required text case, description and a validation regular expression kept as text.
 */
using Garveno.Client.Models;

namespace Garveno.ProductionClient.Models
{
    /// <summary>输入条码校验类</summary>
    public class CodeRule : IEntity, IEntity<int>
    {
        public int Id { get; set; }
        /// <summary>代码标识</summary>
        public string Code { get; set; }
        /// <summary>显示名称</summary>
        public string Name { get; set; }
        /// <summary>文本大小写</summary>
        public TextCase TextCase { get; set; }
        /// <summary>描述</summary>
        public string Description { get; set; }
        /// <summary>正则校验</summary>
        public string ValidationRegex { get; set; }
    }
}

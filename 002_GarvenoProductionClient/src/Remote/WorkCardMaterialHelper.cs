/*
 * Reads work-card material data. It fetches a paged list per production order, scoped to the
 * currently selected production line, and the current materials of a set of work cards filtered by
 * box and shortage options. Both calls go through AppStatus.Default.Rest and return the
 * ApiResult's Value after its error check. They return null when the response itself is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Remote
{
    /// <summary>工单物料静态辅助类</summary>
    public class WorkCardMaterialHelper
    {
        /// <summary>异步获取一个工单物料分页</summary>
        /// <param name="productionOrderId">生产工单Id</param>
        /// <param name="isSmallPiece">是否是小件分组（为null表示不判断此参数，为true则表示是组装件的小件，为false则表示不是小件，即大件或共用物料）</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="pageIndex">索引值，从0开始</param>
        /// <returns>返回工单物料分页集合</returns>
        public static async Task<DataPage<WorkCardMaterial>> GetPageAsync(int productionOrderId, bool? isSmallPiece = null, int pageSize = 20, int pageIndex = 0)
        {
            // The production unit id comes from BusinessContent.Default.ProductionLine, not from a
            // parameter. With no line set it becomes an empty value, as does a null isSmallPiece,
            // while true is written as "True".
            var url = $"api/WorkCardMaterials/ByProductionOrder?productionOrderId={productionOrderId}&productionUnitId={BusinessContent.Default.ProductionLine?.Id}&isSmallPiece={isSmallPiece}&pageSize={pageSize}&pageIndex={pageIndex}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<WorkCardMaterial>>>(url);
            result?.ThrowIfError();

            return result?.Value;
        }

        /// <summary>异步获取工单当前物料清单（不在生产，正在暂停或未开工的）</summary>
        /// <param name="workCardIds">工单Id集合，不可为null</param>
        /// <param name="onlyOnlineBoxes">仅获取在线的物料箱（和"production/getmaterialboxes"时的参数相同）</param>
        /// <param name="onlyInsufficientMaterials">是否只返回领料不足的物料</param>
        /// <param name="withEmptyBoxes">是否要带出空箱（和"production/getmaterialboxes"时的参数相同）</param>
        /// <param name="withPublicMaterialClaims">是否要带上共享物料（默认为否，因为可能涉及数据量大，而app端一般不涉及对共享物料的处理）</param>
        /// <returns>返回异步工单物料清单</returns>
        public static async Task<List<WorkCardMaterial>> GetCurrentMaterialsAsync(IEnumerable<int> workCardIds,
            bool onlyOnlineBoxes, bool onlyInsufficientMaterials, bool withEmptyBoxes, bool withPublicMaterialClaims)
        {
            // A null workCardIds makes Enumerable.Any throw ArgumentNullException; an empty set
            // returns an empty list without a request.
            if (!workCardIds.Any())
                return new List<WorkCardMaterial>();

            var req = new
            {
                workCardIds, onlyOnlineBoxes, onlyInsufficientMaterials, withEmptyBoxes, withPublicMaterialClaims
            };

            var url = "api/Productions/CurrentMaterials";
            // This is a GET that hands the options object to the REST client as its second
            // argument instead of building the query string here.
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<WorkCardMaterial>>>(url, req);
            result?.ThrowIfError();

            return result?.Value;
        }
    }
}

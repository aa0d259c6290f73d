/*
 * Wraps the work-card endpoints of the REST API in static async calls. Each call builds a query
 * URL or a request object, sends it through the shared AppStatus.Default.Rest client and unwraps
 * the ApiResult. The result is asked to throw on error before its Value is returned. Every step
 * uses null-conditional access, so a null response comes back as null rather than an exception.
 * The reads filter by production order, production unit or a set of ids, while
 * RefreshCompletionsAsync and PauseAsync post without returning data. StatusCanBeStart is a shared
 * lookup of the statuses from which a card may be scanned to start; Paused is included so that
 * paused cards can resume.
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
    /// <summary>表示工单的静态工具类</summary>
    public static class WorkCardHelper
    {
        /// <summary>当前工作中心可以被扫码开工的状态集合</summary>
        public static readonly WorkCardStatus[] StatusCanBeStart = new[]
            {
                WorkCardStatus.Standby, WorkCardStatus.MaterialClaiming,
                WorkCardStatus.MaterialReceived, WorkCardStatus.Paused // 已暂停的也可以继续工作
            };

        /// <summary>异步获取一个工单分页集合</summary>
        /// <param name="productionOrderId">工单的Id</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">分页索引值</param>
        /// <returns>返回工单分页集合</returns>
        public static async Task<DataPage<WorkCard>> GetPageAsync(int productionOrderId, int pageSize = 20, int pageIndex = 0)
        {
            // Zero or negative ids are rejected locally with a plain Exception, so no request is
            // sent; the unit-based overload below does no such check.
            if (productionOrderId <= 0) throw new Exception("Invalid Production Order Id.");
            // With the defaults, id 5 gives
            // "api/WorkCards/ByProductionOrder?productionOrderId=5&pageSize=20&pageIndex=0";
            // paging values go through as given.
            var url = $"api/WorkCards/ByProductionOrder?productionOrderId={productionOrderId}&pageSize={pageSize}&pageIndex={pageIndex}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<WorkCard>>>(url);
            result?.ThrowIfError();

            return result?.Value;
        }

        /// <summary>异步获取一个工单分页集合</summary>
        /// <param name="productionUnitId">要过滤的生产单元Id</param>
        /// <param name="statuses">要过滤的工单状态枚举数组，可为null（或空则表示所有状态）</param>
        /// <param name="withSubUnits">是否返回下级工作中心的工单</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">分页索引值</param>
        /// <returns>返回工单分页集合</returns>
        public static async Task<DataPage<WorkCard>> GetPageAsync(int productionUnitId, IEnumerable<WorkCardStatus> statuses, bool withSubUnits, int pageSize = 20, int pageIndex = 0)
        {
            // Null statuses leave statusCsv null, and a null string interpolates as an empty
            // value, giving "statuses=" in the query.
            string statusCsv = null;
            if (statuses != null)
                statusCsv = statuses.JoinArray();

            // withSubUnits is formatted by bool.ToString, so the query carries "True" or "False"
            // rather than lowercase.
            var url = $"api/WorkCards/ByProductionUnit?productionUnitId={productionUnitId}&statuses={statusCsv}&withSubUnits={withSubUnits}&pageSize={pageSize}&pageIndex={pageIndex}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<WorkCard>>>(url);
            result?.ThrowIfError();

            return result?.Value;
        }

        /// <summary>异步获取指定工作中心的指定工单清单</summary>
        /// <param name="productionOrderId">工单Id</param>
        /// <param name="productionUnitId">当前工作中心Id</param>
        /// <returns>返回异步工单清单</returns>
        public static async Task<List<WorkCard>> GetListAsync(int productionOrderId, int productionUnitId)
        {
            var url = $"api/WorkCards/List?productionOrderId={productionOrderId}&productionUnitId={productionUnitId}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<WorkCard>>>(url);
            // A null response skips the error check and the method returns null, so callers must
            // handle a null list as well as exceptions.
            result?.ThrowIfError();

            return result?.Value;
        }

        /// <summary>异步根据Id集合获取工单信息</summary>
        /// <param name="workCardIds">工单的Id集合</param>
        /// <returns>返回工单清单</returns>
        public static async Task<List<WorkCard>> GetListAsync(IEnumerable<int> workCardIds)
        {
            if (workCardIds == null) throw new ArgumentNullException(nameof(workCardIds));
            // An empty id set returns a fresh empty list without calling the server, while a null
            // set has already thrown above.
            if (!workCardIds.Any())
                return new List<WorkCard>();

            var url = $"api/WorkCards/List?ids={workCardIds.JoinArray()}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<WorkCard>>>(url);
            result?.ThrowIfError();

            return result?.Value;
        }

        /// <summary>异步获取指定工单的清单（工单人/工单时间相关数据）</summary>
        /// <param name="workCardIds">工单Id数组</param>
        /// <returns>返回异步工单清单</returns>
        public static async Task<List<WorkCard>> GetCompletionsAsync(IEnumerable<int> workCardIds)
        {
            if (workCardIds == null) throw new ArgumentNullException(nameof(workCardIds));
            // This is the same guard as the id-based GetListAsync: a null set throws, and an empty
            // set returns an empty list and skips the request.
            if (!workCardIds.Any())
                return new List<WorkCard>();

            var url = "api/WorkCards/Completions?ids=" + workCardIds.JoinArray();
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<WorkCard>>>(url);
            result?.ThrowIfError();

            return result?.Value;
        }

        /// <summary>刷新指定工单的清单（工单人/工单时间相关数据）</summary>
        /// <param name="workCardIds">工单Id数组</param>
        public static async Task RefreshCompletionsAsync(IEnumerable<int> workCardIds)
        {
            // Unlike GetCompletionsAsync, a null or empty set is not an error here; the method
            // simply returns without posting.
            if (workCardIds == null || !workCardIds.Any()) return;

            var url = "api/WorkCards/RefreshCompletions?ids=" + workCardIds.JoinArray();
            // The POST carries a null body, so the ids travel only in the query string.
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>(url, null);

            result?.ThrowIfError();
        }

        /// <summary>根据生产工单Id和生产单元Id暂停当前工单</summary>
        /// <param name="productionOrderId">生产工单Id</param>
        /// <param name="productionUnitId">生产单元Id</param>
        public static async Task PauseAsync(int productionOrderId, int productionUnitId)
        {
            // Non-positive ids make the pause a silent no-op, with no request and no exception.
            if (productionOrderId <= 0 || productionUnitId <= 0) return;

            // The anonymous object takes its property names from the variables, productionOrderId
            // and productionUnitId.
            var req = new
            {
                productionOrderId, productionUnitId
            };

            var url = "api/WorkCards/PauseWorkCards";
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>(url, req);

            result?.ThrowIfError();
        }
    }
}

/*
 * Wraps the server's production-order and production endpoints in static async calls. Each method
 * builds a relative URI and either a query object or a posted body, calls the shared
 * AppStatus.Default.Rest client, and unwraps the returned ApiResult. Most methods call
 * ThrowIfError before returning Value, so server-side failures surface as exceptions.
 * GetListAsync, GetProductStatusAsync and GetProductProcedureStatusAsync skip that check and
 * return whatever Value holds. When the client returns no result, the data methods return null and
 * the bool methods return false.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Remote
{
    public static class ProductionOrderHelper
    {
        /// <summary>
        /// Holds the three statuses from which production may be started; nothing in this class
        /// reads it, so callers compare an order's status against it.
        /// </summary>
        public static readonly ProductionOrderStatus[] StatusCanStartProduction =
            new[] {
                ProductionOrderStatus.MaterialClaiming,
                ProductionOrderStatus.MaterialReceived,
                ProductionOrderStatus.InProduction
            };

        public static async Task<DataPage<ProductionOrder>> GetAsync(
            int productionUnitId,
            IEnumerable<ProductionOrderStatus> statuses,
            string processMethod = null,
            DateTime? expectedStartTimeFrom = null,
            DateTime? expectedStartTimeTo = null,
            bool withSubUnits = false,
            int pageSize = 20,
            int pageIndex = 0)
        {
            // When statuses is null, the query field stays null instead of getting an empty joined
            // string.
            string statusCsv = null;

            if (statuses != null)
            {
                statusCsv = StringHelper.JoinArray(statuses);
            }

            // The anonymous object's property names become the request's parameter names, so
            // renaming one (for example withSub or from) changes what the server receives.
            var param = new
            {
                productionUnitId = productionUnitId,
                statusCsv = statusCsv,
                processMethod = processMethod,
                withSub = withSubUnits,
                pageSize = pageSize,
                pageIndex = pageIndex,
                from = expectedStartTimeFrom?.ToString("yyyy/MM/dd HH:mm:ss"),
                to = expectedStartTimeTo?.ToString("yyyy/MM/dd HH:mm:ss"),
            };

            var uri = "api/ProductionUnits/ProductionOrders";

            var result =
                await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<ProductionOrder>>>(
                    uri, param, true);
            // The null-conditional call skips the error check when no result came back, and the
            // method then returns null.
            result?.ThrowIfError();

            return result?.Value;
        }

        public static async Task<DataPage<ProductionOrder>> GetPageAsync(
            string productionOrderType,
            IEnumerable<ProductionOrderStatus> statuses,
            int pageSize,
            int pageIndex)
        {
            // Unlike GetAsync, the statuses sequence is passed as-is rather than being joined into
            // a CSV string first.
            var param = new
            {
                productionOrderType = productionOrderType,
                statuses = statuses,
                pageSize = pageSize,
                pageIndex = pageIndex
            };

            var uri = "api/ProductionOrders/Search";
            var result = await
                AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<ProductionOrder>>>(uri, param, true);
            result?.ThrowIfError();

            return result?.Value;
        }

        public static async Task<IEnumerable<ProductionOrder>> GetListAsync(
            List<int> ids)
        {
            // The ids are joined by StringHelper.JoinArray and appended directly to the query
            // string.
            var requestUri = $"api/ProductionOrders/List?ids=" + StringHelper.JoinArray(ids);

            var result =
                await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProductionOrder>>>
                (requestUri, true);

            // No ThrowIfError here, so a failed result still hands back its Value unchecked.
            return result?.Value;
        }

        /// <summary>
        /// 生产确认
        /// </summary>
        /// <param name="ids">ids of production order</param>
        /// <returns>生产确认成功返回true,否则返回false</returns>
        public static async Task<bool> ConfirmProductionAsync(IEnumerable<int> ids)
        {
            // A null ids is rejected before any request is sent; the exception carries no
            // parameter name.
            if (ids == null)
            {
                throw new ArgumentNullException();
            }

            var uri = "api/ProductionOrders/ProductionConfirm";
            // ToArray enumerates ids once, so the posted body holds a fixed snapshot of the
            // sequence.
            var param = new { ids = ids.ToArray() };
            var result = await
                AppStatus.Default.Rest.PostAsync<ApiResult>(uri, param, authorized: true);
            result?.ThrowIfError();

            // Returns true only when a result exists and reports success; a missing result yields
            // false.
            return result?.IsSuccess == true;
        }

        /// <summary>
        /// 正式开始生产
        /// (调用Productions/IntoProdction)
        /// </summary>
        public static Task<bool> StartProductionAsync(
            ProductionOrder productionOrder,
            IEnumerable<ProductionUnit> productionUnits)
        {
            // Both arguments must be non-null; the unit objects are reduced to their Id values.
            // The id overload then rejects an order id of zero or less and an empty unit list.
            if (productionOrder == null || productionUnits == null)
            {
                throw new ArgumentNullException();
            }

            return StartProductionAsync(productionOrder.Id,
                productionUnits.Select(pu => pu.Id).ToList());
        }

        /// <summary>
        /// 正式开始生产
        /// (调用Productions/IntoProdction)
        /// </summary>
        public static async Task<bool> StartProductionAsync(
            int productionOrderId,
            IEnumerable<int> productionUnitIds)
        {
            // Ids of zero or below are rejected; the exception's message is the parameter name
            // text.
            if (productionOrderId <= 0)
            {
                throw new ArgumentException(nameof(productionOrderId));
            }

            // An empty sequence is rejected here, before any request is made.
            if (productionUnitIds == null || !productionUnitIds.Any())
            {
                throw new ArgumentException(nameof(productionUnitIds));
            }

            var uri = "api/Productions/IntoProduction";
            var param = new
            {
                productionOrderId = productionOrderId,
                productionUnitIds = productionUnitIds
            };

            var result
                = await AppStatus.Default.Rest.PostAsync<ApiResult>(uri, param, authorized: true);
            result?.ThrowIfError();

            return result?.IsSuccess == true;
        }

        public static async Task<List<Product>> GetProductStatusAsync(int productionOrderId)
        {
            // Like GetListAsync, this skips ThrowIfError and returns Value directly.
            var uri = $"api/ProductionOrders/Products?productionOrderId={productionOrderId}";
            var result = await
                AppStatus.Default.Rest.GetAsync<ApiResult<List<Product>>>(uri, true);

            return result?.Value;
        }

        /// <summary>
        /// 获取存在未完成的指定工序的产品
        /// </summary>
        public static async Task<List<ProductProcedureStatus>>
            GetProductProcedureStatusAsync(int productionOrderId, int procedureId)
        {
            // The two ids are appended as query parameters, so the server filters products by both
            // the order and the procedure.
            var uri =
                $"api/Productions/ProductProcedureStatus?productionOrderId={productionOrderId}" +
                $"&procedureId={procedureId}";
            var result =
                await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProductProcedureStatus>>>(
                    uri, true);

            return result?.Value;
        }

        public static async Task<List<ProductionOrder>> GetCurrentProductionOrdersAsync(
            int productionLineId)
        {
            // A failed call throws through ThrowIfError rather than returning an empty list.
            var uri = $"api/Productions/CurrentProductionOrders?productionLineId={productionLineId}";

            var result =
                await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProductionOrder>>>(uri, true);
            result?.ThrowIfError();

            return result?.Value;
        }

        public static async Task<DataPage<ProductionOrder>> GetUnboxedProductionOrdersAsync(
            int productionLineId,
            DateTime? beforeDate,
            int pageSize,
            int pageIndex)
        {
            // beforeDate uses "yyyyMMdd HH:mm:ss", a different format from GetAsync. A null
            // beforeDate interpolates as an empty string, leaving "beforeDate=" with no value.
            string uri =
                $"api/Productions/UnboxedProductionOrders?productionLineId={productionLineId}" +
                $"&beforeDate={beforeDate:yyyyMMdd HH:mm:ss}" +
                $"&pageSize={pageSize}&pageIndex={pageIndex}";

            var result = await AppStatus.Default.Rest
                .GetAsync<ApiResult<DataPage<ProductionOrder>>>(uri, true);
            result?.ThrowIfError();

            return result?.Value;
        }

        public static async Task<List<Product>> GetUnboxedProductsAsync(int productionOrderId)
        {
            // Unlike GetProductStatusAsync, this method checks the result with ThrowIfError before
            // returning it.
            var uri = $"api/Productions/UnboxedProducts?productionOrderId={productionOrderId}";
            var result = await
                AppStatus.Default.Rest.GetAsync<ApiResult<List<Product>>>(uri, true);
            result?.ThrowIfError();

            return result?.Value;
        }

        public static async Task<List<MaterialBox>> PackingProductAsync(
            int productionUnitId,
            List<int> productIds,
            int? boxSize,
            bool onlyOneBox)
        {
            var uri = "api/Productions/PackingProduct";

            // The property names are inferred from the arguments, so renaming a parameter renames
            // the posted field. A null boxSize is sent as null.
            var param = new
            {
                productionUnitId,
                productIds,
                boxSize,
                onlyOneBox
            };

            var result =
                await AppStatus.Default.Rest.PostAsync<ApiResult<List<MaterialBox>>>(
                    uri, param, authorized: true);
            result?.ThrowIfError();

            // Returns the boxes the server produced for the posted products; a missing result
            // yields null.
            return result?.Value;
        }

        /// <summary>
        /// 指定单据作废该单据
        /// (结束生产并修改单据状态)
        /// </summary>
        public static async Task<bool> AbortProductionAsync(int productionOrderId)
        {
            // Invalid ids raise a plain Exception here, not the ArgumentException used by
            // StartProductionAsync.
            if (productionOrderId <= 0)
            {
                throw new Exception("Invalid Production Order Id.");
            }

            var uri = $"api/ProductionOrders/AbortProduction?" +
                $"productionOrderId={productionOrderId}";

            // The order id travels in the query string, and the POST carries a null body.
            var result =
                await AppStatus.Default.Rest.PostAsync<ApiResult>(uri, null, authorized: true);
            result?.ThrowIfError();

            return result?.IsSuccess == true;
        }
    }
}

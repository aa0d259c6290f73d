/*
 * Wraps the server's production-unit material endpoints as static async calls through the shared
 * client in AppStatus.Default.Rest. Each method builds either a query-string URL or an anonymous
 * parameter object, then issues one GET or POST that deserializes into an ApiResult wrapper. When
 * that wrapper is non-null, ThrowIfError runs on it and its Value is returned. A null wrapper
 * instead passes through as a null result without any exception. The class keeps no state of its
 * own, and its methods do not depend on one another or on any call order.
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
    public static class ProductionUnitMaterialHelper
    {
        /// <summary>
        /// 获取产线上的所有物料
        /// </summary>
        /// <param name="productionUnitId"></param>
        /// <returns></returns>
        public static async Task<DataPage<ProductionUnitMaterial>> GetMaterialsPageAsync(int productionUnitId, int pageSize, int pageIndex)
        {
            // includeSubs is fixed to true here, so the page covers the unit's sub-units as well
            // as the unit itself. pageSize and pageIndex are interpolated exactly as given, and
            // this code does not check their range.
            var url = $"api/ProductionUnitMaterials?productionUnitId={productionUnitId}&includeSubs=true&pageSize={pageSize}&pageIndex={pageIndex}";
            // The generic argument is the ApiResult envelope, not the page itself. The page comes
            // out through Value only after the envelope has been checked.
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<ProductionUnitMaterial>>>(url);
            // The null-conditional call means an empty response body skips the error check. In
            // that case the method returns null instead of throwing.
            result?.ThrowIfError();
            return result?.Value;
        }



        /// <summary>
        /// 在生产单元上搜索其上的物料
        /// </summary>
        /// <param name="productionUnitId"></param>
        /// <param name="withNormal"></param>
        /// <param name="withSmallPiece"></param>
        /// <param name="status"></param>
        /// <param name="withSubUnits"></param>
        /// <param name="searchWords"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public static async Task<DataPage<ProductionUnitMaterial>> SearchMaterialsPageAsync(int productionUnitId, bool withNormal, bool withSmallPiece,
            ProductionMaterialStatus? status, bool withSubUnits, string searchWords, int pageSize, int pageIndex)
        {
            // Sent as the POST body, so searchWords and a null status travel without any URL
            // escaping. Unlike the fixed includeSubs in GetMaterialsPageAsync, the caller decides
            // withSubUnits.
            var param = new
            {
                productionUnitId,
                withSubUnits,
                withNormal,
                withSmallPiece,
                status,
                searchWords,
                pageSize,
                pageIndex,
            };
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult<DataPage<ProductionUnitMaterial>>>("api/ProductionUnitMaterials/Search", param);
            result?.ThrowIfError();
            return result?.Value;
        }






        /// <summary>
        /// 手动输入箱码或卷码
        /// </summary>
        /// <param name="productionUnitId"></param>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public static async Task MaterialFeedingAsync(int productionUnitId, string barcode)
        {
            // A single barcode is wrapped in a one-element barcodes array. The request therefore
            // feeds exactly one box or roll code per call.
            var param = new
            {
                productionUnitId = productionUnitId,
                barcodes = new string[] { barcode }
            };
            // The plain ApiResult type is used because this endpoint returns no value to the
            // caller. Success is signalled only by ThrowIfError not throwing.
            var res = await AppStatus.Default.Rest.PostAsync<ApiResult>("api/ProductionUnitMaterials/MaterialFeeding", param);
            res?.ThrowIfError();
        }



        /// <summary>
        /// 获取工序物料的统计信息
        /// </summary>
        /// <param name="productionUnitId"></param>
        /// <param name="productionOrderId"></param>
        /// <returns></returns>
        public static async Task<StationMaterialsSummary> GetRegisteredMaterialsSummaryAsync(int productionUnitId, int productionOrderId)
        {
            // Both ids go into the query string as integers. The request targets the Productions
            // controller, not ProductionUnitMaterials.
            var url = $"api/Productions/RegisteredMaterialsSummary?productionUnitId={productionUnitId}&productionOrderId={productionOrderId}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<StationMaterialsSummary>>(url);
            result?.ThrowIfError();
            return result?.Value;
        }







        /// <summary>
        /// 查找箱码对应的生产单元上的物料。
        /// </summary>
        /// <param name="productionUnitId"></param>
        /// <param name="boxCode"></param>
        /// <returns></returns>
        public static async Task<ProductionUnitMaterial> FindBoxAsync(int productionUnitId, string boxCode)
        {
            // boxCode goes through Uri.EscapeDataString so that characters such as '&' or '='
            // inside a code cannot split the query. A null boxCode makes that call throw
            // ArgumentNullException before any request is sent.
            var url = $"api/ProductionUnitMaterials/FindBox?productionUnitId={productionUnitId}&boxCode={Uri.EscapeDataString(boxCode)}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<ProductionUnitMaterial>>(url);
            result?.ThrowIfError();
            return result?.Value;
        }




        /// <summary>
        /// Posts the given material ids for forced removal from the unit. The method name says
        /// offline, but the endpoint it calls is ForceUnload.
        /// </summary>
        public static async Task ForceOfflineAsync(int productionUnitId, List<int> ids)
        {
            // The ids list goes into the body under the productionUnitMaterialIds key. This method
            // does not check whether the list is null or empty.
            var param = new
            {
                productionUnitId = productionUnitId,
                productionUnitMaterialIds = ids,
            };
            var res = await AppStatus.Default.Rest.PostAsync<ApiResult>("api/ProductionUnitMaterials/ForceUnload", param);
            res?.ThrowIfError();
        }







        /// <summary>
        /// 获取生产线上当前还没有在用的箱码列表
        /// </summary>
        /// <param name="productionLineId"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public static async Task<DataPage<MaterialBox>> GetUnregisteredMaterialBoxesAsync(int productionLineId, int pageSize, int pageIndex)
        {
            // Queries the WorkCardMaterials controller by production line, not by production unit.
            var url = $"api/WorkCardMaterials/UnregisteredMaterialBoxes?productionLineId={productionLineId}&pageSize={pageSize}&pageIndex={pageIndex}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<MaterialBox>>>(url);
            result?.ThrowIfError();
            return result?.Value;
        }

        /// <summary>
        /// 获取能够返箱的箱码列表
        /// </summary>
        /// <param name="productionLineId"></param>
        /// <param name="productionUnitId"></param>
        /// <param name="searchWords"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public static async Task<DataPage<MaterialBox>> GetMaterialBoxesCanBeReturned(int productionLineId, int? productionUnitId, string searchWords, int pageSize, int pageIndex)
        {
            // productionUnitId is nullable, so the caller can leave it unset. The object is handed
            // to GetAsync alongside the URL, and the client decides how it is sent.
            var param = new
            {
                productionLineId = productionLineId,
                productionUnitId = productionUnitId,
                searchWords = searchWords,
                pageSize = pageSize,
                pageIndex = pageIndex,
            };
            var res = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<MaterialBox>>>("api/ProductionUnitMaterials/MaterialBoxesCanBeReturned", param);
            res?.ThrowIfError();
            return res?.Value;
        }




        /// <summary>
        /// 获取生产单制定使用的证号列表
        /// </summary>
        /// <param name="productionUnitId"></param>
        /// <returns></returns>
        public static async Task<DataPage<ProductionUnitMaterial>> GetProductionOrderMaterialsAsync(int productionUnitId, IEnumerable<int> productionOrderIds,
            bool withNormalMaterials, bool withSmallPieceMaterials, ProductionMaterialStatus? status, int pageSize, int pageIndex)
        {
            // Boolean flags interpolate as "True" or "False". For example, passing true and false
            // yields withNormalMaterials=True&withSmallPieceMaterials=False.
            var url = $"api/ProductionUnitMaterials/ProductionOrderMaterials?productionUnitId={productionUnitId}" +
                      $"&withNormalMaterials={withNormalMaterials}" +
                      $"&withSmallPieceMaterials={withSmallPieceMaterials}" +
                      $"&pageSize={pageSize}&pageIndex={pageIndex}";
            // When productionOrderIds is null or empty, the parameter is left out of the URL
            // entirely. It is never sent as an empty value.
            if (productionOrderIds != null && productionOrderIds.Any())
            {
                // The ids are flattened into a single query value with the JoinArray extension.
                url += $"&productionOrderIds=" + productionOrderIds.JoinArray();
            }
            // A null status adds nothing to the URL. When a value is set, it interpolates as the
            // enum member's name, not its number.
            if (status != null)
            {
                url += $"&status={status}";
            }

            var res = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<ProductionUnitMaterial>>>(url);
            res?.ThrowIfError();
            return res?.Value;
        }


        /// <summary>
        /// 获取工序物料的统计信息
        /// </summary>
        /// <param name="productionUnitId"></param>
        /// <param name="materialClaimId"></param>
        /// <returns></returns>
        public static async Task<DataPage<MaterialQuantity>> GetMaterialSummaryPageAsync(
            int productionUnitId, int? materialClaimId, bool? isSmallPiece, ProductionMaterialStatus? status, 
            int pageSize, int pageIndex)
        {
            // Unlike GetMaterialSummaryAsync, this variant pages its results and filters by
            // material claim and small-piece flag instead of production order.
            var url = $"api/ProductionUnitMaterials/SummaryPage";
            // Null members such as materialClaimId, isSmallPiece or status are passed along as
            // they are. includeSubs is fixed to true here.
            var param = new
            {
                productionUnitId,
                materialClaimId,
                isSmallPiece,
                status,
                includeSubs = true,
                pageSize,
                pageIndex,
            };
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<MaterialQuantity>>>(url, param);
            result?.ThrowIfError();
            return result?.Value;
        }

        /// <summary>
        /// 获取工序物料的统计信息
        /// </summary>
        /// <param name="productionUnitId"></param>
        /// <param name="productionOrderId"></param>
        /// <returns></returns>
        public static async Task<List<MaterialQuantity>> GetMaterialSummaryAsync(int productionUnitId, int productionOrderId,
            IEnumerable<int> materialIds, ProductionMaterialStatus? status, bool includeSubs)
        {
            var url = $"api/ProductionUnitMaterials/Summary";
            // materialIds is flattened with JoinArray before being placed in the object. Nothing
            // here checks materialIds for null before that call.
            var param = new
            {
                productionUnitId,
                productionOrderId,
                materialIds = materialIds.JoinArray(),
                status,
                includeSubs,
            };
            // Returns the whole list in one response with no paging. The caller passes includeSubs
            // explicitly instead of having it fixed.
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<MaterialQuantity>>>(url, param);
            result?.ThrowIfError();
            return result?.Value;
        }






        /// <summary>
        /// 获取生产线上的面料卷号规格列表
        /// </summary>
        /// <param name="productionLineId"></param>
        /// <returns></returns>
        public static async Task<List<MaterialClaimBox>> GetPublicMaterialClaimBoxesAsync(int productionLineId)
        {
            // Only the production line id is sent. The path segment is written exactly as the
            // server route expects, spelling included.
            var url = $"api/ProductionUnitMaterials/PublicMaterialCliamBoxes?productionLineId={productionLineId}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<MaterialClaimBox>>>(url);
            result?.ThrowIfError();
            return result?.Value;
        }

    }
}

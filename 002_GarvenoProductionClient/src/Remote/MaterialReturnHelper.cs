/*
 * Wraps the server calls for material return records and their boxes, each going through the
 * shared AppStatus.Default.Rest client and unwrapping an ApiResult envelope into its Value. Search
 * and creation send a POST body, while box lookups send a GET with the parameters in the query
 * string.
 */
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Remote
{
    public static class MaterialReturnHelper
    {


        public static async Task<DataPage<MaterialReturn>> SearchAsync(
            int productionUnitId, int pageSize, int pageIndex)
        {
            // The anonymous object takes its property names from the variables, so
            // productionUnitId, pageSize and pageIndex become the field names in the request body.
            var parameters = new
            {
                productionUnitId,
                pageSize,
                pageIndex
            };

            var path = $"api/MaterialReturns/Search";
            var res = await AppStatus.Default.Rest
                .PostAsync<ApiResult<DataPage<MaterialReturn>>>(path, parameters, true);
            // If the response is null, no error check runs and the method returns null instead of
            // throwing.
            res?.ThrowIfError();
            return res?.Value;
        }

        public static async Task<DataPage<MaterialReturnBox>>
            GetBoxesPageAsync(int materialReturnId, int pageSize, int pageIndex)
        {
            // For example, with ids 7, 20 and 0 this builds
            // "api/MaterialReturnBoxes?materialReturnId=7&pageSize=20&pageIndex=0".
            var path = $"api/MaterialReturnBoxes?materialReturnId={materialReturnId}" +
                $"&pageSize={pageSize}&pageIndex={pageIndex}";
            var res = await AppStatus.Default.Rest
                .GetAsync<ApiResult<DataPage<MaterialReturnBox>>>(path, true);

            res?.ThrowIfError();
            return res?.Value;
        }

        /// <summary>
        /// 创建料箱退料记录
        /// </summary>
        public static async Task<MaterialReturn>
            CreateAsync(int productionUnitId, IEnumerable<int> boxIds)
        {
            // Rejects a non-positive unit id or a null or empty box list before any request is
            // sent.
            if (productionUnitId <= 0 || boxIds == null || !boxIds.Any())
            {
                throw new ArgumentException();
            }
            var data = new
            {
                productionUnitId = productionUnitId,
                boxIds = boxIds.ToList()
            };
            var path = $"api/MaterialReturns/CreateAuthorized";
            var res = await AppStatus.Default.Rest
                .PostAsync<ApiResult<MaterialReturn>>(path, data, true);
            res?.ThrowIfError();
            return res?.Value;
        }


        /// <summary>
        /// 返回所有的料箱退料记录中的料箱
        /// </summary>
        /// <param name="materialReturnId">指定退料申请ID</param>
        public static async Task<List<MaterialReturnBox>>
            GetAllBoxesAsync(int materialReturnId)
        {
            // Unlike GetBoxesPageAsync, this fetches every box of the record in one unpaged list.
            var path = $"api/MaterialReturnBoxes/List?materialReturnId={materialReturnId}";
            var res = await AppStatus.Default.Rest
                .GetAsync<ApiResult<List<MaterialReturnBox>>>(path, true);
            res?.ThrowIfError();
            return res?.Value;
        }
    }
}

/*
 * Fetches bill-of-materials lists from the REST API, either for a product material or for a
 * production order, through the shared client on AppStatus.Default.Rest, unwrapping each ApiResult
 * envelope.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Remote
{
    public static class BomHelper
    {
        public static async Task<List<BomMaterial>> GetMaterialsAsync(int productMaterialId)
        {
            // Zero and negative ids are rejected before any request is sent.
            if (productMaterialId <= 0)
            {
                throw new ArgumentException($"Invalid Product Material Id.");
            }
            var uri = $"api/Bom/{productMaterialId}/Materials";

            ApiResult<List<BomMaterial>> result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<BomMaterial>>>(uri);
            // If the deserialized result is null, the error check is skipped and the method
            // returns null instead of throwing.
            result?.ThrowIfError();
            return result?.Value;
        }
        public static async Task<List<BomMaterial>> GetProductionOrderBomAsync(int productionOrderId)
        {
            if (productionOrderId <= 0)
            {
                throw new ArgumentException($"Invalid Product Order Id.");
            }
            // Here the id is passed as a query parameter, not as a path segment as in the
            // materials lookup.
            var uri = $"api/ProductionOrders/Bom?productionOrderId={productionOrderId}";

            ApiResult<List<BomMaterial>> result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<BomMaterial>>>(uri);
            result?.ThrowIfError();
            return result?.Value;
        }
    }
}

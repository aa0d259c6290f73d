/*
 * Looks up material boxes from the REST API by numeric id or by code, and lists the products held
 * in a box. Each call goes through AppStatus.Default.Rest and unwraps an ApiResult envelope.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Remote
{
    public static class MaterialBoxHelper
    {
        public static async Task<MaterialBox> GetAsync(int boxId)
        {
            if (boxId <= 0)
            {
                throw new ArgumentException($"Invalid Material Box Id.", nameof(boxId));
            }
            var uri = $"api/materialBoxes/{boxId}/summary";
            ApiResult<MaterialBox> result = await AppStatus.Default.Rest.GetAsync<ApiResult<MaterialBox>>(uri);
            result?.ThrowIfError();
            return result?.Value;
        }
        public static async Task<MaterialBox> GetAsync(string boxCode)
        {
            // Null or empty codes are rejected, but a whitespace-only code passes this check.
            if (string.IsNullOrEmpty(boxCode))
            {
                throw new ArgumentException($"Invalid Material Box Code.", nameof(boxCode));
            }
            // The code is escaped so that spaces or & cannot break the query string; for example
            // "A B" is sent as "A%20B".
            var uri = $"api/materialBoxes/EntitySummary?code={Uri.EscapeDataString(boxCode)}";
            ApiResult<MaterialBox> result = await AppStatus.Default.Rest.GetAsync<ApiResult<MaterialBox>>(uri);
            result?.ThrowIfError();
            return result?.Value;
        }
        public static async Task<List<Product>> GetProductsInBoxAsync(int boxId)
        {
            if (boxId <= 0)
            {
                throw new ArgumentException($"Invalid Material Box Id.", nameof(boxId));
            }
            // Products come from a ProductBoxes route, while box lookups use materialBoxes, though
            // both take the same box id.
            var uri = $"api/ProductBoxes/{boxId}/Products";

            ApiResult<List<Product>> result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<Product>>>(uri);
            // If the result is null, the method returns null without throwing.
            result?.ThrowIfError();
            return result?.Value;
        }
    }
}

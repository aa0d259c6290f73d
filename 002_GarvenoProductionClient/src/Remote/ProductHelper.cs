/*
 * Finds a single product by its tracking number through the shared REST client, and returns null
 * if the deserialized result is null.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using System;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Remote
{
    public static class ProductHelper
    {
        public static async Task<Product> GetProductAsync(string trackingNumber)
        {
            if (string.IsNullOrEmpty(trackingNumber))
            {
                throw new ArgumentException($"Invalid Product Tracking Number.");
            }
            // Escaping keeps a tracking number that contains / or ? inside one path segment; for
            // example "A/1" becomes "A%2F1".
            var uri = $"api/Products/TrackingNumbers/{Uri.EscapeDataString(trackingNumber)}";

            ApiResult<Product> result = await AppStatus.Default.Rest.GetAsync<ApiResult<Product>>(uri);
            result?.ThrowIfError();
            return result?.Value;
        }
    }
}

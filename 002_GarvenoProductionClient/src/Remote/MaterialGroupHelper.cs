/*
 * Fetches one material group by id from the REST API and unwraps its ApiResult envelope.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Remote
{
    public static class MaterialGroupHelper
    {
        public static async Task<MaterialGroup> GetAsync(int id)
        {
            // The id is placed in the path without any check, so zero or negative values are sent
            // to the server.
            var uri = $"api/MaterialGroups/{id}";
            ApiResult<MaterialGroup> result = await AppStatus.Default.Rest.GetAsync<ApiResult<MaterialGroup>>(uri);
            result?.ThrowIfError();
            return result?.Value;
        }
    }
}

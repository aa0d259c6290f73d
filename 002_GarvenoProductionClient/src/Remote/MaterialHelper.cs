/*
 * Fetches material data from the remote API through the shared AppStatus.Default.Rest client with
 * authorized requests. Each reply is unwrapped the same way: ThrowIfError is called on a non-null
 * ApiResult envelope and its Value is returned, or null when no envelope came back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Remote
{
    public static class MaterialHelper
    {
        public static async Task<Material> GetAsync(int id)
        {
            string url = $"api/Materials/{id}/Summary";
            var ar = await AppStatus.Default.Rest.GetAsync<ApiResult<Material>>(url, authorized: true);
            ar?.ThrowIfError();
            return ar?.Value;
        }

        public static async Task<List<Material>> GetListAsync(List<int> materialIds)
        {
            // StringHelper.JoinArray joins the ids into one query value, so the whole list goes
            // out in a single request.
            string url = "api/Materials/List?ids=" + StringHelper.JoinArray(materialIds);
            var ar = await AppStatus.Default.Rest.GetAsync<ApiResult<List<Material>>>(url, authorized: true);
            ar?.ThrowIfError();
            return ar?.Value;
        }

        public static async Task<MaterialGroup> GetMaterialGroupAsync(int materialId)
        {
            string url = $"api/Materials/MaterialGroup?materialId={materialId}";
            var ar = await AppStatus.Default.Rest.GetAsync<ApiResult<MaterialGroup>>(url, authorized: true);
            ar?.ThrowIfError();
            return ar?.Value;
        }
    }
}

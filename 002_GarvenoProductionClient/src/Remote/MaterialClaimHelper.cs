/*
 * Wraps the material-claim endpoints of the remote API as static async calls through the shared
 * AppStatus.Default.Rest client, each sent with authorized: true. Every method builds a URL or an
 * anonymous body, reads the reply as an ApiResult envelope, calls ThrowIfError on it and returns
 * its Value. A null envelope skips the check and yields null. No state is kept between calls.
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
    public static class MaterialClaimHelper
    {
        public static async Task<MaterialClaim> GenerateAsync(IEnumerable<int> productionOrderIds)
        {
            string url = "api/MaterialClaims/GenerateAuthorized";
            // ToArray reads the sequence once, so a lazy query is not re-run. An empty sequence
            // sends an empty array, and a null one throws ArgumentNullException before any request
            // is made.
            var model = new
            {
                ProductionOrderIds = productionOrderIds.ToArray(),
            };
            var ar = await AppStatus.Default.Rest.PostAsync<ApiResult<MaterialClaim>>(url, model, authorized: true);
            ar?.ThrowIfError();
            return ar?.Value;
        }

        public static async Task<DataPage<MaterialClaim>> SearchAsync(int productionUnitId, int pageSize, int pageIndex)
        {
            // Paging values go in the POST body here, whereas the box and job-group queries below
            // pass them in the query string.
            var model = new
            {
                ProductionUnitId = productionUnitId,
                PageSize = pageSize,
                PageIndex = pageIndex,
            };
            string url = "api/MaterialClaims/Search";
            var ar = await AppStatus.Default.Rest.PostAsync<ApiResult<DataPage<MaterialClaim>>>(url, model, authorized: true);
            ar?.ThrowIfError();
            return ar?.Value;
        }

        public static async Task<DataPage<MaterialClaimBox>> GetMaterialBoxesAsync(int materialClaimId, int pageSize, int pageIndex)
        {
            string url = $"api/MaterialClaimBoxes?materialClaimId={materialClaimId}&pageSize={pageSize}&pageIndex={pageIndex}";
            var ar = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<MaterialClaimBox>>>(url, authorized: true);
            ar?.ThrowIfError();
            return ar?.Value;
        }

        public static async Task<DataPage<MaterialClaimJobGroup>> GetMaterialClaimJobGroupsAsync(int materialClaimId, int pageSize, int pageIndex)
        {
            string url = $"api/MaterialClaimJobs/Groups?materialClaimId={materialClaimId}&pageSize={pageSize}&pageIndex={pageIndex}";
            var ar = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<MaterialClaimJobGroup>>>(url, authorized: true);
            ar?.ThrowIfError();
            return ar?.Value;
        }
    }
}

/*
 * Requests procedure check rules via the REST client held by AppStatus.Default, either for a set
 * of procedure ids or for one product. Each method rejects bad input before any request is sent
 * and calls ThrowIfError on a non-null response.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Remote
{
    public static class ProcedureCheckRuleHelper
    {
        public static async Task<List<ProcedureCheckRule>> GetListAsync(IEnumerable<int> procedureIds)
        {
            // Null and empty sequences both throw here, so the query string is only built when
            // there is at least one id.
            if (procedureIds == null || !procedureIds.Any()) { throw new ArgumentException("Invalid Procedure Ids."); }
            var url = "api/ProcedureCheckRules/List?procedureIds=" + StringHelper.JoinArray(procedureIds);
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProcedureCheckRule>>>(url);
            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task<List<ProcedureCheckRule>> GetProductCheckRulesAsync(int productId)
        {
            // Zero and negative ids throw before the request URL is built.
            if (productId <= 0) { throw new ArgumentException("Invalid Product Id."); }
            var url = $"api/ProcedureCheckRules/ProductCheckRules?productId={productId}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProcedureCheckRule>>>(url);
            result?.ThrowIfError();
            return result?.Value;
        }
    }
}

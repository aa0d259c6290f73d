/*
 * Reads work shifts through the shared AppStatus.Default.Rest client, either the whole list or one
 * shift by its code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Remote
{
    public static class WorkShiftHelper
    {
        public static async Task<List<WorkShift>> GetAllAsync()
        {
            string method = "api/WorkShifts/All";

            ApiResult<List<WorkShift>> result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<WorkShift>>>(method, traceEnabled: true);

            // If the result is null, the method returns a null list, not an empty one.
            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task<WorkShift> GetAsync(string code)
        {
            // The code is escaped so that characters such as '&' or '#' stay inside the Code
            // parameter.
            string method = $"api/WorkShifts/Entity?Code={System.Uri.EscapeDataString(code)}";

            ApiResult<WorkShift> result = await AppStatus.Default.Rest.GetAsync<ApiResult<WorkShift>>(method, traceEnabled: true);

            result?.ThrowIfError();
            return result?.Value;
        }
    }
}

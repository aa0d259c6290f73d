/*
 * Requests the print template list from the api/core endpoint via the REST client held by
 * AppStatus.Default, then calls ThrowIfError on the response.
 */
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Remote
{
    public static class PrintTemplateHelper
    {
        public static async Task<List<PrintTemplate>> GetListAsync()
        {
            var url = "api/core/PrintTemplates/List";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<PrintTemplate>>>(url);
            // If the response is null, this check is skipped and the method returns null instead
            // of throwing.
            result?.ThrowIfError();
            return result?.Value;
        }
    }
}

/*
 * Fetches the items of a named common code list from the core REST API through
 * AppStatus.Default.Rest.
 */
using Garveno.ProductionClient.Models;

using System;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Windows;
using Garveno.Client.Models;
using Garveno.Client;

namespace Garveno.ProductionClient.Remote
{
    /// <summary>
    /// 公共代码相关的 API 调用
    /// </summary>
    static class CommonCodeHelper
    {
        public static async Task<CommonCodeItem[]> GetCodeItemsAsync(string commonCode)
        {
            // An empty code throws ArgumentNullException just as null does.
            if (string.IsNullOrEmpty(commonCode))
                throw new ArgumentNullException();

            string url = "api/core/CommonCodeItems/List?commonCode=" + Uri.EscapeDataString(commonCode);

            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<CommonCodeItem[]>>(url);
            // A null response yields null rather than an exception; an error result is raised by
            // ThrowIfError.
            result?.ThrowIfError();
            return result?.Value;
        }
        
    }
}

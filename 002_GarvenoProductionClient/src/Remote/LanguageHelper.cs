/*
 * Downloads a language together with its words, using its code and revision. The two methods call
 * the IfNewer and IfDifference endpoints and are otherwise identical.
 */
using System;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;

namespace Garveno.ProductionClient.Remote
{
    public static class LanguageHelper
    {
        public static async Task<Language> GetIfNewerAsync(RestClient restClient, string code, int revision)
        {
            string method = $"api/Core/Languages/IfNewer?code={Uri.EscapeDataString(code)}&revision={revision}&withWords=true";

            // Tracing is off, and ThrowIfError is not called: Value is returned as is, or null if
            // the result is null.
            ApiResult<Language> result = await restClient.GetAsync<ApiResult<Language>>(method, traceEnabled: false);

            return result?.Value;
        }

        public static async Task<Language> GetIfDifferenceAsync(RestClient restClient, string code, int revision)
        {
            string method = $"api/Core/Languages/IfDifference?code={Uri.EscapeDataString(code)}&revision={revision}&withWords=true";

            ApiResult<Language> result = await restClient.GetAsync<ApiResult<Language>>(method, traceEnabled: false);

            return result?.Value;
        }
    }
}

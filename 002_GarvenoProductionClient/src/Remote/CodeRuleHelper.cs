/*
 * Fetches code rules for a set of codes in one request: the codes are joined with
 * StringHelper.JoinArray, URL-escaped into a single query value, and the API result is checked
 * with ThrowIfError before its value is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using Garveno.Client;

namespace Garveno.ProductionClient.Remote
{
    public static class CodeRuleHelper
    {
        public static async Task<IEnumerable<CodeRule>> GetCodeRulesAsync(IEnumerable<string> codes)
        {
            if (codes == null)
            {
                throw new ArgumentNullException();
            }

            // An empty set returns an empty array at once, so no request is sent.
            if (!codes.Any())
            {
                return new CodeRule[0];
            }

            var api = "api/core/CodeRules/List?codes=" + Uri.EscapeDataString(StringHelper.JoinArray(codes));
            var resp = await AppStatus.Default.Rest.GetAsync<ApiResult<CodeRule[]?>>(api);
            resp?.ThrowIfError();
            return resp?.Value!;
        }
    }
}

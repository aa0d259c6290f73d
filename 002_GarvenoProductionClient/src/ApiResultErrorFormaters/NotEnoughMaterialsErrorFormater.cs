/*
 * Turns an API result carrying the not-enough-materials error code into a localized heading
 * followed by one line per shortage. Format prints each error entry's key and value as given.
 * FormatAsync instead resolves the distinct material ids through MaterialHelper and prints each
 * material's code and name.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Remote;
using Garveno.ProductionClient.Utility;

namespace Garveno.ProductionClient.ApiResultErrorFormaters
{
    public class NotEnoughMaterialsErrorFormater : ApiResultErrorFormater
    {
        public override string Format(ApiResult apiResult, Language language)
        {
            var sb = new StringBuilder(language.GetText("Shortage Materials:"));
            if (apiResult.Errors != null)
            {
                // Each entry becomes its own line after the heading; with null Errors only the
                // heading is returned.
                foreach (var item in apiResult.Errors)
                {
                    sb.AppendLine();
                    sb.AppendFormat("{0}: {1}", item.Key, item.Value);
                }
            }
            return sb.ToString();
        }
        public override async Task<string> FormatAsync(ApiResult apiResult, Language language)
        {
            var sb = new StringBuilder(language.GetText("Shortage Materials:"));
            if (apiResult.Errors != null)
            {
                // Entries without an Id are dropped and repeats collapse, e.g. Ids 5, 5 and null
                // give the single lookup id 5.
                var materialIds = apiResult.Errors.Select(e => e.Id).Where(id => id.HasValue).Select(id => id.Value).Distinct().ToList();
                // With no ids the lookup is skipped and only the heading is returned.
                if (materialIds.Any())
                {
                    try
                    {
                        var materials = await MaterialHelper.GetListAsync(materialIds);
                        foreach(var m in materials)
                        {
                            sb.AppendLine();
                            sb.AppendFormat("{0}: {1}", m.Code, m.Name);
                        }
                    }
                    catch(Exception ex)
                    {
                        // A failed lookup still yields a message, with the exception text in place
                        // of the material lines.
                        sb.AppendLine();
                        sb.Append(ex.Message);
                    }
                }
            }
            return sb.ToString();
        }
        public override bool IsSupport(string errorCode)
        {
            return string.Equals(errorCode, ErrorCodes.NotEnoughMaterials, StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Builds the localized message for the previous-procedure-not-reported error code. The error
 * entries' ids are matched against the work cards of the stations in BusinessContent.Default, and
 * each station holding a matching card is named once. When no station matches, the raw ids are
 * listed instead. FormatAsync only wraps the synchronous result.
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
    public class PreviousProcedureNotReportedErrorFormater : ApiResultErrorFormater
    {
        public override string Format(ApiResult apiResult, Language language)
        {
            var sb = new StringBuilder(language.GetText("There are still previous procedure that have not been reported."));
            if (apiResult.Errors != null)
            {
                var procedureIds = apiResult.Errors.Select(e => e.Id).Where(id => id.HasValue).Select(id => id.Value).Distinct().ToList();
                // Pairs every station with each of its work cards, keeps pairs whose card's
                // ProcedureId is among the ids, and reduces them to distinct stations, so a
                // station with several matching cards is listed once.
                var pus = BusinessContent.Default.ProductionStations.SelectMany(pu => pu.WorkCards, (pu, wc) => new { pu, wc }).Where(pair => procedureIds.Contains(pair.wc.ProcedureId)).Select(pair => pair.pu).Distinct().ToList();
                if (pus.Any())
                {
                    foreach (var pu in pus)
                    {
                        sb.AppendLine();
                        sb.AppendFormat(language.GetText("Station {0} has not been reported."), pu.Code);
                    }
                }
                else
                {
                    sb.AppendLine();
                    // Falls back to the ids themselves, joined by StringHelper, when none of them
                    // maps to a known station.
                    sb.Append(StringHelper.JoinArray(procedureIds));
                }
            }
            return sb.ToString();
        }
        public override Task<string> FormatAsync(ApiResult apiResult, Language language)
        {
            return Task.FromResult(this.Format(apiResult, language));
        }
        public override bool IsSupport(string errorCode)
        {
            return string.Equals(errorCode, ErrorCodes.PreviousProcedureNotReported, StringComparison.OrdinalIgnoreCase);
        }
    }
}

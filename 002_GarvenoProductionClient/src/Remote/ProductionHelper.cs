/*
 * Wraps production-floor server endpoints as static async calls, all going through the shared
 * AppStatus.Default.Rest client. Each method builds either an anonymous form posted as the body or
 * a query string, sends it, and calls ThrowIfError on the returned ApiResult. It then returns the
 * result's IsSuccess flag or Value, or nothing for the abnormal-time and epi submit calls. If the
 * client hands back a null result, no exception is raised and callers get false or null, so they
 * must handle both. The two nested classes are request bodies for starting and ending abnormal
 * time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Remote
{
    public static class ProductionHelper
    {
        /// <summary>
        /// procedureIds is copied with ToList before sending, so a lazy query is enumerated once,
        /// here. A null sequence throws ArgumentNullException before any request goes out.
        /// </summary>
        public static async Task<bool> InspectProductAsync(string trackingNumber, InspectionResult inspectionResult, IEnumerable<int> procedureIds, string qcTag)
        {
            var inspectionForm = new
            {
                trackingNumber = trackingNumber,
                inspectionResult = inspectionResult,
                procedureIds = procedureIds.ToList(),
                qcTag = qcTag
            };

            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>("api/Productions/InspectProduct", inspectionForm, true);

            // The null-conditional call skips the error check when the client returned no result.
            // That case falls through to the next line instead of throwing.
            result?.ThrowIfError();
            // Comparing the nullable flag with true turns a missing result into false rather than
            // null.
            return result?.IsSuccess == true;
        }

        public static async Task<bool> InspectKeyMaterialAsync(int productId, InspectionResult inspectionResult, int productionUnitId, string qcTag)
        {
            var inspectionForm = new
            {
                productId = productId,
                inspectionResult = inspectionResult,
                productionUnitId = productionUnitId,
                qcTag = qcTag
            };

            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>("api/Productions/InspectKeyMaterial", inspectionForm, true);

            result?.ThrowIfError();
            return result?.IsSuccess == true;
        }

        public static async Task<StockIn> ProductInStockAsync(int productionUnitId, IEnumerable<int> boxIds)
        {
            // Unlike procedureIds above, boxIds is not copied into a list here, so the caller's
            // sequence object goes straight into the form.
            var form = new
            {
                productionUnitId = productionUnitId,
                boxIds = boxIds
            };

            var result = await AppStatus.Default.Rest.PostAsync<ApiResult<StockIn>>("api/Productions/ProductBoxesInStock", form, true);

            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task<bool> WorkShiftOfflineAsync(int productionLineId)
        {
            var url = $"api/Productions/WorkShiftOffline?productionLineId={productionLineId}";
            // The id travels in the query string, so the POST sends a null body.
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>(url, null, true);

            result?.ThrowIfError();
            return result?.IsSuccess == true;
        }

        public static async Task<DataPage<ProductKeyMaterialPair>> GetWorkCardKeyMaterialsAsync(List<int> workCardIds, string searchWords, int pageSize, int pageIndex)
        {
            // searchWords is added only when it is non-empty, so null and empty both leave the
            // filter off. Uri.EscapeDataString keeps reserved characters from breaking the query,
            // for example "a b&c" becomes "a%20b%26c".
            var url = $"api/ProductionWorks/WorkCardKeyMaterials?workCardIds={workCardIds.JoinArray()}&pageSize={pageSize}&pageIndex={pageIndex}";
            if (!string.IsNullOrEmpty(searchWords))
                url += "&searchWords=" + Uri.EscapeDataString(searchWords);

            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<ProductKeyMaterialPair>>>(url, true);

            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task<List<MaterialGroupEpiConfig>> GetEpiConfigsAsync(int productionOrderId)
        {
            // The isEnabled flag is fixed to true, so only enabled configs are requested.
            var url = $"api/Productions/EpiConfigs?productionOrderId={productionOrderId}&isEnabled=true";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<MaterialGroupEpiConfig>>>(url, true);

            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task SubmitEpiAsync(List<MaterialGroupEpiLog> logs)
        {
            // An empty list returns without contacting the server. A null list makes Any throw
            // ArgumentNullException.
            if (!logs.Any())
                return;

            var url = "api/MaterialGroupEpiLogs/SaveBatch";
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>(url, logs, true);

            result?.ThrowIfError();
        }

        public static async Task<MaterialGroupEpiLogType?> GetNextEpiTypeAsync(int productionOrderId)
        {
            var url = $"api/Productions/NextEpiType?productionOrderId={productionOrderId}";
            // The value type is a nullable enum, so a null return can come either from the
            // server's value or from a missing result. Callers cannot tell the two apart.
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<MaterialGroupEpiLogType?>>(url, true);

            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task<MaterialBox> PackingOutputMaterialsAsync(int productionUnitId, int materialId, double quantity)
        {
            var form = new
            {
                productionUnitId = productionUnitId, 
                materialId = materialId, 
                quantity = quantity
            };

            var result = await AppStatus.Default.Rest.PostAsync<ApiResult<MaterialBox>>("api/Productions/PackingOutputMaterials", form, true);

            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task<List<ProductionOutputBox>> GetUnstockedOutputBoxesAsync(int productionUnitId)
        {
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProductionOutputBox>>>($"api/Productions/UnstockedOutputBoxes?productionUnitId={productionUnitId}", true);

            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task<DataPage<MaterialBox>> SearchLineSideMaterialsAsync(int productionUnitId, bool? isSmallPiece, string searchWords, int pageSize, int pageIndex)
        {
            // A null isSmallPiece is interpolated as an empty string, producing
            // "isSmallPiece=&pageSize=…". true is rendered as "True".
            var url = $"api/MaterialStocks/LineSideStockSearch?productionUnitId={productionUnitId}&isSmallPiece={isSmallPiece}&pageSize={pageSize}&pageIndex={pageIndex}";
            if (!string.IsNullOrEmpty(searchWords))
                url += "&searchWords=" + Uri.EscapeDataString(searchWords);

            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<MaterialBox>>>(url, true);

            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task<List<ProductionTime>> GetActiveProductionTimes(int productionOrderId, int productionUnitId, ProductionTimeType type)
        {
            // Interpolating the enum writes its member name, not its numeric value, into the
            // query.
            var url = $"api/Productions/ActiveProductionTimes?productionOrderId={productionOrderId}&productionUnitId={productionUnitId}&type={type}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProductionTime>>>(url, true);

            result?.ThrowIfError();
            return result?.Value;
        }

        public static async Task StartAbnormalTime(StartAbnormalTimeArgs args)
        {
            // No value is returned, so a failure reaches the caller only as the exception raised
            // by ThrowIfError.
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>("api/Productions/StartAbnormalTime", args, true);

            result?.ThrowIfError();
        }

        public static async Task EndAbnormalTime(EndAbnormalTimeArgs args)
        {
            // Same pattern as StartAbnormalTime: the caller sees only the exception from
            // ThrowIfError, or a completed task.
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>("api/Productions/EndAbnormalTime", args, true);

            result?.ThrowIfError();
        }

        /// <summary>
        /// Starts an abnormal time of the order at the unit; the reasons are code item names.
        /// </summary>
        public class StartAbnormalTimeArgs
        {
            public int ProductionOrderId { get; set; }
            public int ProductionUnitId { get; set; }
            public string[] AbnormalReasons { get; set; }
        }

        /// <summary>
        /// Ends the given abnormal times; RecoverToNormal puts the unit back into normal time.
        /// </summary>
        public class EndAbnormalTimeArgs
        {
            public int ProductionOrderId { get; set; }
            public int ProductionUnitId { get; set; }
            public int[] AbnormalIds { get; set; }
            public bool RecoverToNormal { get; set; }
        }
    }
}

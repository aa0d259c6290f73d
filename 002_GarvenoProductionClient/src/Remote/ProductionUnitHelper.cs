/*
 * Wraps the production server's REST endpoints as static async calls, each returning data carried
 * in an ApiResult envelope. Every method builds a relative URL, sends a GET or POST with a final
 * true argument, and runs ThrowIfError on the envelope when one came back. It then returns the
 * envelope's Value or IsSuccess, or null or false when no envelope came back. All methods except
 * StartLineAsync go through the shared AppStatus.Default.Rest client, so AppStatus must be set up
 * before they are called. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garveno.ProductionClient.Models;
using System.Threading;
using Garveno.Client;
using Garveno.Client.Models;

namespace Garveno.ProductionClient.Remote
{
    /// <summary>
    /// Callers must handle a null result, which means no envelope came back, as a separate case
    /// from an empty list.
    /// </summary>
    public static class ProductionUnitHelper
    {
        /// <summary>
        /// Unlike the other methods, this one takes its client and cancellation token from the
        /// caller, so a start request can be cancelled and can target a client other than
        /// AppStatus.Default.Rest.
        /// </summary>
        public static async Task<StartLineResult> StartLineAsync(RestClient restClient, string userName, CancellationToken cancellationToken)
        {
            string url = $"api/Productions/StartProductionLine";
            // The user name travels in the POST body, not in the query string.
            var result = await restClient.PostAsync<ApiResult<StartLineResult>>(url, new { UserName = userName }, cancellationToken, true);
            // The null-conditional call skips the error check when no envelope came back, and the
            // next line then returns null instead of throwing.
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<IList<ProductionUnit>> GetEmployeeProductionUnitsAsync(int employeeId, string unitType)
        {
            // Uri.EscapeDataString throws ArgumentNullException on null, so unitType must not be
            // null.
            string url = $"api/ProductionUnitWorkers/WorkerProudctionUnits?employeeId={employeeId}&unitType={Uri.EscapeDataString(unitType)}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProductionUnit>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<ProductionUnit> GetProductionUnitAsync(string code)
        {
            // The code is escaped so that characters such as '&' or spaces cannot break the query
            // string. A null code throws before any request is sent.
            string url = $"api/ProductionUnits/EntitySummary?code={Uri.EscapeDataString(code)}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<ProductionUnit>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<List<ProductionUnit>> GetSubUnitsAsync(int id)
        {
            // Only the first page of 20 rows is requested, so a parent with 25 sub-units returns
            // just 20 of them.
            string url = $"api/ProductionUnits/SubItems?parentId={id}&pageSize=20&pageIndex=0";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<ProductionUnit>>>(url, true);
            result?.ThrowIfError();
            // A missing Value or missing Rows gives null rather than an empty list, the same as a
            // missing envelope.
            return result == null ? null : result.Value?.Rows?.ToList();
        }

        public static async Task<List<MaterialQuantity>> GetUnboxedMaterialsAsync(int productionUnitId)
        {
            string url = $"api/Productions/UnboxedMaterials?productionUnitId={productionUnitId}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<MaterialQuantity>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<List<ProductionUnitWorker>> GetUnderWorkersAsync(int id)
        {
            // The isEnabled filter is fixed, so only workers the server marks as enabled come
            // back.
            string url = $"api/ProductionUnitWorkers/UnderWorkers?parentId={id}&isEnabled=True";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProductionUnitWorker>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<List<WorkCard>> GetActiveWorkCardsAsync(IEnumerable<int> productionUnitIds)
        {
            string url = "api/Productions/ActiveWorkCards";
            // The ids are copied into an array before the request is built. Enumerable.ToArray
            // throws ArgumentNullException when productionUnitIds is null.
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<WorkCard>>>(url, new { productionUnitIds = productionUnitIds.ToArray() }, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<List<ProductionUnitWorker>> GetCurrentWorkersAsync(int productionUnitId, bool withChildren = false)
        {
            // A bool in an interpolated string prints as "True" or "False", so the default call
            // sends withChildren=False.
            string url = $"api/ProductionUnitWorkers/CurrentWorkers?productionUnitId={productionUnitId}&withChildren={withChildren}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProductionUnitWorker>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<bool> WorkerOnlineAsync(int productionUnitId, string employeeNumber, bool autoOfflineIfNeed)
        {
            string url = "api/ProductionUnitWorkers/WorkerOnline";
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>(url, new { productionUnitId, employeeNumber, autoOfflineIfNeed }, true);
            result?.ThrowIfError();
            // True only when an envelope came back and reports success. A missing envelope reads
            // as failure instead of throwing.
            return result == null ? false : result.IsSuccess;
        }

        public static async Task<bool> WorkerOfflineAsync(int productionUnitId, string employeeNumber)
        {
            string url = "api/ProductionUnitWorkers/WorkerOffline";
            // Takes the same arguments as WorkerOnlineAsync apart from the auto-offline flag, and
            // reports its result the same way.
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>(url, new { productionUnitId, employeeNumber }, true);
            result?.ThrowIfError();
            return result == null ? false : result.IsSuccess;
        }

        public static async Task<List<MaterialBox>> GetBoxesToInStockAsync(int productionLineId)
        {
            string url = $"api/Productions/BoxesToInStock?ProductionLineId={productionLineId}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<MaterialBox>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<bool> OfflineWorkersBeforeAsync(List<int> stationIds, DateTime date)
        {
            string url = "api/ProductionUnitWorkers/WorkerOfflineAll";
            // The date goes inside the POST body, so its text form is left to the client's
            // serializer. PackingHistory, by contrast, formats its date explicitly.
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>(url, new { stationIds, date }, true);
            result?.ThrowIfError();
            return result == null ? false : result.IsSuccess;
        }

        public static async Task<List<ProductionUnitTool>> GetProductionUnitToolsAsync(int productionUnitId, string toolType, bool? isEnabled)
        {
            // A null isEnabled prints as an empty string, so "isEnabled=" is sent with no value.
            // True and false send "True" and "False".
            string url = $"api/ProductionUnitTools/List?productionUnitId={productionUnitId}&isEnabled={isEnabled}";
            // A null or empty toolType leaves the parameter out entirely rather than sending it
            // blank.
            if (!string.IsNullOrEmpty(toolType))
                url += $"&toolType={Uri.EscapeDataString(toolType)}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<ProductionUnitTool>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<List<MaterialBox>> GetUnstockedOutputBoxesAsync(int productionUnitId)
        {
            string url = $"api/Productions/UnstockedOutputBoxes?productionUnitId={productionUnitId}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<MaterialBox>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<List<MaterialQuantity>> GetStorageMaterialsAsync(int productionUnitId, int productionOrderId, bool withLocked)
        {
            // All three filters are always sent. withLocked prints as "True" or "False".
            string url = $"api/ProductionUnitStorages/Materials?productionUnitId={productionUnitId}&productionOrderId={productionOrderId}&withLocked={withLocked}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<MaterialQuantity>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<List<StockTransfer>> GetUnfinishedStockTransfersAsync(int productionUnitId)
        {
            string url = $"api/Productions/UnfinishedTransfers?productionUnitId={productionUnitId}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<StockTransfer>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<List<MaterialBox>> GetStockTransferBoxesAsync(int stockTransferId)
        {
            string url = $"api/Productions/StockTransferBoxes?stockTransferId={stockTransferId}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<MaterialBox>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<bool> ConfirmReceiveStockTransferAsync(int id)
        {
            string url = $"api/Productions/ConfirmReceiveStockTransfer?stockTransferId={id}";
            // The id travels in the query string, so the POST has no body.
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>(url, null, true);
            result?.ThrowIfError();
            return result == null ? false : result.IsSuccess;
        }

        public static async Task<DataPage<Pallet>> GetPackingHistoryAsync(int productionLineId, DateTime? beforeDate, int pageSize, int pageIndex)
        {
            // pageSize and pageIndex are passed through unchecked. The date added below uses a
            // fixed pattern with no offset, so the server gets a time of day with no time zone
            // attached.
            string url = $"api/Productions/PackingHistory?productionLineId={productionLineId}&pageSize={pageSize}&pageIndex={pageIndex}";
            // Without a date the whole history is paged, newest first as the server orders it.
            if (beforeDate.HasValue)
                url += "&beforeDate=" + Uri.EscapeDataString(beforeDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            // The page comes back whole, so the caller reads the rows and any paging fields from
            // the returned DataPage.
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<Pallet>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }

        public static async Task<List<MaterialBox>> GetPalletBoxesAsync(int palletId)
        {
            // Returns the boxes on one pallet, typically one chosen from the packing history page.
            string url = $"api/Productions/PalletBoxes?palletId={palletId}";
            var result = await AppStatus.Default.Rest.GetAsync<ApiResult<List<MaterialBox>>>(url, true);
            result?.ThrowIfError();
            return result == null ? null : result.Value;
        }
    }
}

/*
 * Wraps the stock-in endpoints: a paged search of stock-in records, and two ways to read one
 * record's items, either paged or as the whole list. Each call goes through the shared
 * AppStatus.Default.Rest client and then runs ThrowIfError on the API result. A server error
 * therefore surfaces as an exception, while a null response makes the method return null.
 */
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garveno.ProductionClient.Remote
{
    public static class StockInHelper
    {
        public static async Task<DataPage<StockIn>?> SearchAsync(int pageSize, int pageIndex)
        {
            // The filter is fixed to the ProductionUnit owner type and to the production line
            // currently held in BusinessContent.Default, so only the paging values come from the
            // caller.
            var request = new
            {
                OwnerType = "ProductionUnit",
                ProductionLine = BusinessContent.Default.ProductionLine.Code,
                PageSize = pageSize,
                PageIndex = pageIndex,
            };
            var resp = await AppStatus.Default.Rest.PostAsync<ApiResult<DataPage<StockIn>>>("api/StockIns/Search", request);
            resp?.ThrowIfError();
            return resp?.Value;
        }

        public static async Task<DataPage<StockInItem>?> GetItemsPageAsync(int stockInId, int pageSize, int pageIndex)
        {
            var api = $"api/StockInItems?stockInId={stockInId}&pageSize={pageSize}&pageIndex={pageIndex}";
            var resp = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<StockInItem>>>(api);
            resp?.ThrowIfError();
            return resp?.Value;
        }


        public static async Task<List<StockInItem>?> GetAllItemsAsync(int stockInId)
        {
            var api = $"api/StockInItems/List?stockInId={stockInId}";
            var resp = await AppStatus.Default.Rest.GetAsync<ApiResult<List<StockInItem>>>(api);
            resp?.ThrowIfError();
            return resp?.Value;
        }

    }
}

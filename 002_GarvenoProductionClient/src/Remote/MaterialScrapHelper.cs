/*
 * Wraps the server's material-scrap endpoints as static async calls that read the shared REST
 * client from AppStatus.Default and keep no state of their own. Each method builds a route or an
 * anonymous request body, awaits a typed ApiResult, and returns its Value when IsSuccess is true.
 * Otherwise the result goes to ThrowIfError, and null is returned only if that call does not
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Linq;
using System.Threading.Tasks;

using Garveno.Client.Models;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Remote {

    public static class MaterialScrapHelper {

        //List
        public static async Task<DataPage<MaterialScrap>> SearchAsync(int productionUnitId, int pageSize, int pageIndex) {
            // The property names of this anonymous object are the field names the search endpoint
            // receives, so renaming them changes the request. For example, pageSize 20 and
            // pageIndex 2 are sent as PageSize 20 and PageIndex 2.
            var parameters = new {
                ProductionUnitId = productionUnitId,
                PageSize = pageSize,
                PageIndex = pageIndex
            };

            //Post & Get
            var api = "api/MaterialScraps/Search";
            var ar = await AppStatus.Default.Rest.PostAsync<ApiResult<DataPage<MaterialScrap>>>(api, parameters, true);
            // Comparing with true sends both a null result and a failed result into the else
            // branch.
            if (ar?.IsSuccess == true) {
                return ar.Value;
            }
            else {
                ar.ThrowIfError();
                // This line is reached only when ThrowIfError returns without throwing, so callers
                // must cope with a null page.
                return null;
            }//if
        }//method


        //Items
        public static async Task<DataPage<MaterialScrapItem>> GetItemsAsync(int materialScrapId, int pageSize, int pageIndex) {
            // Ids and paging values are integers, so they go into the query string without
            // escaping.
            var api = $"api/MaterialScrapItems?materialScrapId={materialScrapId}&pageSize={pageSize}&pageIndex={pageIndex}";
            var ar = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<MaterialScrapItem>>>(api, true);
            if (ar?.IsSuccess == true) {
                return ar.Value;
            }
            else {
                ar.ThrowIfError();
                return null;
            }//if
        }//method


        //List
        public static async Task<List<MaterialScrapType>> GetMaterialScrapTypesAsync() {
            //Get
            var api = "api/MaterialScrapTypes/All";
            var ar = await AppStatus.Default.Rest.GetAsync<ApiResult<List<MaterialScrapType>>>(api, true);
            if (ar?.IsSuccess == true) {
                return ar.Value;
            }
            else {
                ar.ThrowIfError();
                return null;
            }//if
        }//method


        //Create
        public static async Task<MaterialScrap> CreateAsync(int productionUnitId, IEnumerable<MaterialScrapItem> items) {
            //Argument check
            if (productionUnitId <= 0) {
                throw new ArgumentException();
            }//if

            // A null or empty sequence is refused before any request is made, and Any() only looks
            // for a first element.
            if (items == null || !items.Any()) {
                throw new ArgumentException();
            }//if

            //Query
            var parameters = new {
                ProductionUnitId = productionUnitId,
                ScrapItems = items.Select(it => new { it.SubtypeId, it.MaterialBoxId, it.Quantity, it.TrackingNumber, it.Description })
            };

            //Post
            var api = "api/MaterialScraps/CreateAuthorized";
            // The body carries only SubtypeId, MaterialBoxId, Quantity, TrackingNumber and
            // Description of each item. The projection is lazy, so items is enumerated again after
            // the Any() check, when the body is read.
            var ar = await AppStatus.Default.Rest.PostAsync<ApiResult<MaterialScrap>>(api, parameters, true);
            if (ar?.IsSuccess == true) {
                return ar.Value;
            }
            else {
                ar.ThrowIfError();
                return null;
            }//if
        }//method
               

        //Find
        public static async Task<MaterialBox> GetBoxIfScrapableAsync(int productionUnitId, string materialBoxCode) {
            // Uri.EscapeDataString keeps characters such as '&' or spaces in the box code from
            // splitting the query string. It throws ArgumentNullException when the code is null.
            var api = $"api/MaterialScraps/GetBoxIfScrapable?productionUnitId={productionUnitId}&materialBoxCode={Uri.EscapeDataString(materialBoxCode)}";
            var ar = await AppStatus.Default.Rest.GetAsync<ApiResult<MaterialBox>>(api, true);
            if (ar?.IsSuccess == true) {
                return ar.Value;
            }
            else {
                ar.ThrowIfError();
                return null;
            }//if
        }//method

    }//class

}//namespace

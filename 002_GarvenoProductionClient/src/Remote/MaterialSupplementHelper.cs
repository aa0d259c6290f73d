/*
 * Wraps the server's material-supplement endpoints in static async calls over the shared
 * AppStatus.Default.Rest client. Search posts a paging body, item lookup reads a summary route,
 * and creation checks its inputs before posting. Each call returns ApiResult.Value on success.
 * Otherwise it passes the result to ThrowIfError and returns null only if that call does not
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

    public static class MaterialSupplementHelper {


        //List
        public static async Task<DataPage<MaterialSupplement>> SearchAsync(int productionUnitId, int pageSize, int pageIndex) {
            var parameters = new {
                ProductionUnitId = productionUnitId,
                PageSize = pageSize,
                PageIndex = pageIndex
            };

            //Post & Get
            var api = "api/MaterialSupplements/Search";
            var ar = await AppStatus.Default.Rest.PostAsync<ApiResult<DataPage<MaterialSupplement>>>(api, parameters, true);
            if (ar?.IsSuccess == true) {
                return ar.Value;
            }
            else {
                ar.ThrowIfError();
                return null;
            }//if
        }//method


        //Items
        public static async Task<DataPage<MaterialSupplementItem>> GetItemsAsync(int materialSupplementId, int pageSize, int pageIndex) {
            // Items are read from the Summary route, with the supplement id and paging sent as
            // plain integers in the query.
            var api = $"api/MaterialSupplementItems/Summary?materialSupplementId={materialSupplementId}&pageSize={pageSize}&pageIndex={pageIndex}";
            var ar = await AppStatus.Default.Rest.GetAsync<ApiResult<DataPage<MaterialSupplementItem>>>(api, true);
            if (ar?.IsSuccess == true) {
                return ar.Value;
            }
            else {
                ar.ThrowIfError();
                return null;
            }//if
        }//method


        //Create
        public static async Task<MaterialSupplement> CreateAsync(int materialClaimId, int productionOrderId, IEnumerable<MaterialQuantity> materials) {
            //Argument check
            if (materialClaimId <= 0 || productionOrderId <= 0) {
                // Both ids must be positive. Zero or a negative value fails with ArgumentException
                // before any request is made.
                throw new ArgumentException();
            }//if

            // An empty material list is refused, so a supplement is never posted without lines.
            if (materials == null || !materials.Any()) {
                throw new ArgumentException();
            }//if

            //Query
            var parameters = new {
                MaterialClaimId = materialClaimId,
                SupplementItems = materials.Select(mt => { return new { ProductionOrderId = productionOrderId, MaterialId = mt.MaterialId, QuantityToSupplement = mt.Quantity }; }).ToList()
            };

            //Post
            var api = "api/MaterialSupplements/CreateAuthorized";
            // Every line reuses the single productionOrderId and is materialized by ToList. For
            // example, order 9 with a material whose MaterialId is 5 and Quantity is 2 becomes
            // ProductionOrderId 9, MaterialId 5, QuantityToSupplement 2.
            var ar = await AppStatus.Default.Rest.PostAsync<ApiResult<MaterialSupplement>>(api, parameters, true);
            if (ar?.IsSuccess == true) {
                return ar.Value;
            }
            else {
                ar.ThrowIfError();
                // This line is reached only if ThrowIfError returns without throwing, so callers
                // must handle a null supplement.
                return null;
            }//if
        }//method


    }//class

}//namespace

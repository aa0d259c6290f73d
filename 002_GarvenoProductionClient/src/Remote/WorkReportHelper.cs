/*
 * Posts finished-work reports to the WorkReports endpoints, one method per reporting mode: by
 * piece, by whole order, by batch quantity, by JIT material, by disassembly and by repair. Each
 * method packs its arguments into an anonymous request object and posts it through
 * AppStatus.Default.Rest. It then returns the created ProductionWork records. Error checking runs
 * only when a response exists, so a null response yields null, or false for disassembly, instead
 * of throwing. No method here validates the unit, shift or order ids before sending.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Remote
{
    /// <summary>工单报工静态辅助类</summary>
    public static class WorkReportHelper
    {
        /// <summary>以按件的方式报工（只报完工，单个件）</summary>
        /// <param name="productionUnitId">交付本工作的生产工作中心Id（实际操作者所在的位置）（ProductionWork.ProductionUnitById）</param>
        /// <param name="workShiftId">班次Id</param>
        /// <param name="productTrackingNumber">从成品二维码中解析出的运单号字符串</param>
        /// <param name="quality">生产质量</param>
        /// <param name="qcTag">生产质检Tag</param>
        /// <returns>返回异步结果，若成功，返回报工记录</returns>
        public static async Task<List<ProductionWork>> ReportFinishByPieceAsync(int productionUnitId, int workShiftId, string productTrackingNumber, ProductQuality quality, string qcTag)
        {
            // The single scanned tracking number is wrapped in a one-element array under
            // productTrackingNumbers, so the endpoint receives a list even though one piece is
            // reported per call.
            var req = new
            {
                productionUnitId,
                workShiftId,
                productTrackingNumbers = new[] { productTrackingNumber },
                quality,
                qcTag
            };

            var url = "api/WorkReports/ReportByPiece";
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult<List<ProductionWork>>>(url, req);
            // The async error check is awaited only for a non-null result; a null response skips
            // it and the method returns null.
            if (result != null) await result.ThrowIfErrorAsync();

            return result?.Value;
        }

        /// <summary>成品开工确认后调用此方法生成批量的报工记录信息（一次多个），指定了待报工的生产工单，按工单数量全检</summary>
        /// <param name="productionUnitId">交付本工作的生产工作中心Id（实际操作者所在的位置）（ProductionWork.ProductionUnitById）</param>
        /// <param name="workShiftId">班次Id</param>
        /// <param name="productionOrderId">生产工单Id</param>
        /// <param name="quality">生产质量</param>
        /// <param name="qcTag">生产质检Tag</param>
        /// <returns>返回异步结果，若成功，返回报工记录集合</returns>
        public static async Task<List<ProductionWork>> ReportFinishOneAsync(int productionUnitId, int workShiftId, int productionOrderId, ProductQuality quality, string qcTag)
        {
            // No quantity field is sent, unlike ReportFinishByBatchAsync, so the server gets only
            // the order id to report against.
            var req = new
            {
                productionUnitId,
                workShiftId,
                productionOrderId,
                quality,
                qcTag
            };

            var url = "api/WorkReports/ReportOne";
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult<List<ProductionWork>>>(url, req);
            if (result != null) await result.ThrowIfErrorAsync();

            return result?.Value;
        }

        /// <summary>成品开工确认后调用此方法生成批量的报工记录信息（一次多个），用于批量生产的报工</summary>
        /// <param name="productionUnitId">交付本工作的生产工作中心Id（实际操作者所在的位置）（ProductionWork.ProductionUnitById）</param>
        /// <param name="workShiftId">班次Id</param>
        /// <param name="productionOrderId">生产工单Id</param>
        /// <param name="quantity">报工数量</param>
        /// <param name="quality">生产质量</param>
        /// <param name="qcTag">生产质检Tag</param>
        /// <returns>返回异步结果，若成功，返回报工记录集合</returns>
        public static async Task<List<ProductionWork>> ReportFinishByBatchAsync(int productionUnitId, int workShiftId, int productionOrderId, double quantity, ProductQuality quality, string qcTag)
        {
            // quantity is a double, so a fractional amount such as 2.5 passes through unchanged,
            // with no local check for zero or negatives.
            var req = new
            {
                productionUnitId,
                workShiftId,
                productionOrderId,
                quantity,
                quality,
                qcTag
            };

            var url = "api/WorkReports/ReportByBatch";
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult<List<ProductionWork>>>(url, req);
            if (result != null) await result.ThrowIfErrorAsync();

            return result?.Value;
        }

        /// <summary>以按件及JIT的方式报工（只报完工，单个件）</summary>
        /// <param name="productionUnitId">交付本工作的生产工作中心Id</param>
        /// <param name="workShiftId">班次Id</param>
        /// <param name="productionOrderId">生产工单Id</param>
        /// <param name="materialTrackingNumber">从材料二维码中解析出的运单号字符串</param>
        /// <param name="quality">生产质量</param>
        /// <param name="qcTag">生产质检Tag</param>
        /// <returns>返回异步结果，若成功，返回报工记录信息</returns>
        public static async Task<List<ProductionWork>> ReportFinishByJitAsync(int productionUnitId, int workShiftId, int productionOrderId, string materialTrackingNumber, ProductQuality quality, string qcTag)
        {
            // As in piece reporting, the one scanned material number goes out as a single-element
            // materialTrackingNumbers array alongside the order id.
            var req = new
            {
                productionUnitId,
                workShiftId,
                productionOrderId,
                materialTrackingNumbers = new[] { materialTrackingNumber },
                quality,
                qcTag
            };

            var url = "api/WorkReports/ReportByJit";
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult<List<ProductionWork>>>(url, req);
            if (result != null) await result.ThrowIfErrorAsync();

            return result?.Value;
        }

        /// <summary>成品开工确认后调用此方法生成报工记录信息（拆解方式）</summary>
        /// <param name="productionUnitId">交付本工作的生产工作中心Id（实际操作者所在的位置）（ProductionWork.ProductionUnitById）</param>
        /// <param name="productionOrderId">生产工单Id</param>
        /// <param name="outputMaterials">输出的物料清单（含物料Id及使用量）</param>
        /// <returns>返回异步结果，表示是否成功。若发生错误，会抛异常</returns>
        public static async Task<bool> ReportDisassemblyAsync(int productionOrderId, int productionUnitId, List<MaterialQuantity> outputMaterials)
        {
            // The properties are named explicitly in PascalCase. This method takes the order id
            // first and the unit id second, the reverse of the other methods, so callers passing
            // two ints must keep the order straight. No shift, quality or QC tag is sent.
            var req = new
            {
                ProductionOrderId = productionOrderId,
                ProductionUnitId = productionUnitId,
                OutputMaterials = outputMaterials
            };

            var url = "api/WorkReports/ReportDisassembly";
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult>(url, req);
            // This call uses the synchronous ThrowIfError and returns IsSuccess instead of
            // records; a null response gives false rather than an exception.
            result?.ThrowIfError();

            return result?.IsSuccess ?? false;
        }

        /// <summary>产生报工记录（修复），总是按筐修复成品</summary>
        /// <param name="productionUnitId">交付本工作的生产工作中心Id（实际操作者所在的位置）（ProductionWork.ProductionUnitById）</param>
        /// <param name="workShiftId">班次Id</param>
        /// <param name="productionOrderId">被修复的生产工单Id</param>
        /// <param name="productIds">被修复的成品序列Id集合（极少数情况下可为null），如果为null，则尝试从materialUsages里取</param>
        /// <param name="materialUsages">修复主件时使用的物料清单（含物料Id及使用量，可为空）</param>
        /// <param name="quality">生产质量</param>
        /// <param name="qcTag">生产质检Tag</param>
        /// <returns>返回异步结果，若成功，返回报工记录集合</returns>
        public static async Task<List<ProductionWork>> ReportRepairAsync(int productionUnitId, int workShiftId, int productionOrderId, IEnumerable<int> productIds, IEnumerable<MaterialUsage> materialUsages, ProductQuality quality, string qcTag)
        {
            // productIds and materialUsages go out exactly as given, nulls included, with no local
            // check or fallback between them.
            var req = new
            {
                productionOrderId,
                productionUnitId,
                workShiftId,
                productIds,
                materialUsages,
                quality,
                qcTag
            };

            var url = "api/WorkReports/ReportRepair";
            var result = await AppStatus.Default.Rest.PostAsync<ApiResult<List<ProductionWork>>>(url, req);
            // The same null-guarded async error check as the other report calls runs before the
            // records are returned.
            if (result != null) await result.ThrowIfErrorAsync();

            return result?.Value;
        }
    }
}

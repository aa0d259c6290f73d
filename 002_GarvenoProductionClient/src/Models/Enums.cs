/*
 * Enumerations used by the production client's models: lifecycle statuses of production orders,
 * work cards, products, material claims, returns, scraps, supplements, stock movements and print
 * jobs, plus inspection, sampling, printing and message settings. Every member carries an explicit
 * number, so reordering members does not change their values. A few members are aliases that share
 * a number with another member.
 */
using System;

namespace Garveno.ProductionClient.Models
{
    public enum CheckRuleDataType
    {
        Text = 0,
        Number = 1,
        Boolean = 2,
        EnumList = 3,
    }

    public enum ConnectionState
    {
        Disconnected = 0,
        Connected = 1,
        Connecting = 2,
    }

    public enum FilterMaterialType
    {
        All = 0,
        Normal = 1,
        SmallPiece = 2,
    }

    public enum InspectionMethod
    {
        Fully = 0,
        Sample = 1,
        Exemption = 2,
    }

    public enum InspectionResult
    {
        Passed = 0,
        Rejected = 1,
        Doubt = 2,
    }

    public enum MaterialBoxSource
    {
        Unknown = 0,
        Self = 1,
        Supplier = 2,
        Customer = 3,
        Other = 4,
    }

    /// <summary>
    /// Uses the same names and numbers as MaterialClaimStatus and MaterialSupplementStatus, so
    /// values correspond one to one across the three.
    /// </summary>
    public enum MaterialClaimBoxStatus
    {
        New = 0,
        Confirmed = 1,
        OffShelf = 2,
        Sent = 3,
        Received = 4,
        Finished = 5,
        Cancelled = 6,
    }

    public enum MaterialClaimScope
    {
        Private = 0,
        Collection = 1,
        Public = 2,
    }

    public enum MaterialClaimStatus
    {
        New = 0,
        Confirmed = 1,
        OffShelf = 2,
        Sent = 3,
        Received = 4,
        Finished = 5,
        Cancelled = 6,
    }

    public enum MaterialGroupEpiLogType
    {
        FirstPiece = 0,
        Midway = 1,
        LastPiece = 2,
    }

    public enum MaterialReturnBoxStatus
    {
        Pending = 0,
        Confirmed = 1,
        Lost = 2,
    }

    public enum MaterialReturnStatus
    {
        New = 0,
        Confirmed = 1,
        Counting = 2,
        InStock = 3,
        Finished = 4,
        Cancelled = 5,
    }

    /// <summary>
    /// Same names and numbers as MaterialReturnStatus, from New at 0 to Cancelled at 5.
    /// </summary>
    public enum MaterialScrapStatus
    {
        New = 0,
        Confirmed = 1,
        Counting = 2,
        InStock = 3,
        Finished = 4,
        Cancelled = 5,
    }

    public enum MaterialStockStatus
    {
        OutStock = 0,
        InStock = 1,
    }

    public enum MaterialSupplementStatus
    {
        New = 0,
        Confirmed = 1,
        OffShelf = 2,
        Sent = 3,
        Received = 4,
        Finished = 5,
        Cancelled = 6,
    }

    public enum MaterialTrackAccuracy
    {
        ByPiece = 0,
        ByBatch = 1,
        /// <summary>
        /// Regular is an alias of ByPiece, both 0, so parsing "Regular" yields ByPiece, and
        /// ToString on 0 may return either name.
        /// </summary>
        Regular = ByPiece,
    }

    /// <summary>
    /// The values are powers of two so behaviours combine, e.g. Dialog | Voice is 5; Default is 0
    /// and sets no behaviour, so HasFlag(Default) is true for any value.
    /// </summary>
    [Flags]
    public enum MessageBehaviour
    {
        Default = 0,
        Dialog = 1,
        Toast = 2,
        Voice = 4,
        Band = 8,
        State = 16,
    }

    /// <summary>
    /// Values rise from Information at 0 to FatalError at 3 in the listed order.
    /// </summary>
    public enum MessageLevel
    {
        Information = 0,
        Warning = 1,
        Error = 2,
        FatalError = 3,
    }

    public enum PaperOrientation
    {
        Portrait = 0,
        Landscape = 1,
    }

    public enum PrintColorType
    {
        BlackAndWhite = 0,
        Color = 1,
    }

    public enum PrintJobStatus
    {
        Standby = 0,
        Generating = 1,
        Printing = 2,
        Finished = 3,
        Failed = 4,
        Cancelled = 5,
    }

    public enum ProductOrderOfOutput
    {
        Normal = 0,
        FirstPiece = 1,
        LastPiece = 2,
    }

    public enum ProductQuality
    {
        Unknown = 0,
        Good = 1,
        Defective = 2,
    }

    public enum ProductStatus
    {
        New = 0,
        InProduction = 1,
        ProductionFinished = 2,
        InStock = 3,
        OnShelf = 4,
        OffShelf = 5,
        OutStock = 6,
        Shipped = 7,
        Received = 8,
        Cancelled = 9,
        /// <summary>
        /// Default and Stocked are aliases of New and InStock, so they compare equal to those
        /// members and ToString may print either name.
        /// </summary>
        Default = New,
        Stocked = InStock,
    }

    public enum ProductionTimeType
    {
        Normal = 0,
        Abnormal = 1,
    }

    public enum ProductionMaterialStatus
    {
        Unloaded = 0,
        Loaded = 1,
    }

    public enum ProductionOrderCloseType
    {
        None = 0,
        Auto = 1,
        Abort = 2,
        Cancell = 3,
    }

    public enum ProductionOrderOutputType
    {
        Default = 0,
        Production = 1,
        Disassemble = 2,
        Repair = 3,
    }

    public enum ProductionOrderStatus
    {
        New = 0,
        Dispatched = 1,
        ProductionConfirmed = 2,
        MaterialClaiming = 3,
        MaterialReceived = 4,
        InProduction = 5,
        Finished = 6,
        Paused = 7,
        Cancelled = 8,
    }

    public enum SamplingStrategy
    {
        ByRatio = 0,
        ByQuantity = 1,
    }

    public enum ScheduleType
    {
        Manual = 0,
        Auto = 1,
    }

    public enum StockInReason
    {
        Purchase = 0,
        Production = 1,
        StockCount = 2,
        SaleReturn = 3,
        Other = 4,
        MaterialReturn = 5,
    }

    public enum StockInStatus
    {
        New = 0,
        Confirmed = 1,
        OnShelf = 2,
        Finished = 3,
        Cancelled = 4,
    }

    public enum StockTransferStatus
    {
        New = 0,
        Confirmed = 1,
        Processing = 2,
        Finished = 3,
        Cancelled = 4,
    }

    public enum TextCase
    {
        Default = 0,
        UpperCase = 1,
        LowerCase = 2,
    }

    public enum WarehouseStatus
    {
        Warehouse = 0,
        ProductionStation = 1,
    }

    public enum WorkCardStatus
    {
        Standby = 0,
        MaterialClaiming = 1,
        MaterialReceived = 2,
        InProduction = 3,
        Finished = 4,
        Paused = 5,
        Cancelled = 6,
    }
}

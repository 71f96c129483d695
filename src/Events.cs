/*
 * Event records for trace info changes, each implementing ITraceInfoEvent. Their parameterless
 * constructors fill every field with Guid.Empty, empty strings or zero. The other constructors
 * copy values straight from the TraceInfo and TraceBomItem domain objects.
 */
using Newtonsoft.Json;
using Itminus.FSharpExtensions;
using StdUnit.Zero.Core;
using Microsoft.Extensions.Localization;

namespace MeldeRo.Traces.Core
{

    public record TraceInfoCreated(
        Guid Id,
        string ProductLine,
        string WorkOrderCode,
        string ProductCode,
        string PIN
    ) : ITraceInfoEvent
    {
        public TraceInfoCreated()
           : this(Guid.Empty, string.Empty, string.Empty, string.Empty, string.Empty)
        { }

        /// <summary>
        /// Copies id, product line, work order, product code and PIN from the trace info.
        /// </summary>
        public TraceInfoCreated(TraceInfo traceinfo)
            : this(traceinfo.Id, traceinfo.ProductLine, traceinfo.WorkOrderCode, traceinfo.ProductCode, traceinfo.PIN)
        { }
    }

    /// <summary>
    /// Carries only the trace info id and the PIN it was bound to.
    /// </summary>
    public record TraceInfoPinBound(
        Guid TraceInfoId,
        string PIN
    ) : ITraceInfoEvent;

    public record TraceInfoBomItemAdded(
        Guid TraceInfoId,
        string PIN,
        Guid TraceBomItemId,
        string BomItemCode,
        string StationCode,
        string ActivityCode,
        string SKU,
        decimal Consumption
    ) : ITraceInfoEvent
    {
        public TraceInfoBomItemAdded()
            : this(Guid.Empty, string.Empty, Guid.Empty, string.Empty, string.Empty, string.Empty, string.Empty, decimal.Zero)
        { }

        /// <summary>
        /// Takes the trace id and PIN from the trace info and the rest from the item. StationCode
        /// is filled from item.Station.
        /// </summary>
        public TraceInfoBomItemAdded(TraceInfo tr, TraceBomItem item)
            : this(tr.Id, tr.PIN, item.Id, item.BomItemCode, item.Station, item.ActivityCode, item.SKU, item.Consumption)
        { }
    }

}

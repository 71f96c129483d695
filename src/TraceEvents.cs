/*
 * Defines the immutable event records that describe changes to a trace record, each tagged with
 * the empty ITraceInfoEvent marker interface. Every event carries the trace's Guid and PIN, and
 * the item events add item-level fields. The created, BOM-item-added and process-item-added events
 * also have two extra constructors. One takes no arguments and fills in placeholder values. The
 * other copies values from a TraceInfo and, for the item events, from a TraceBomItem or
 * TraceProcItem. Removed and updated events have only their positional constructors.
 */
using System;
using Newtonsoft.Json.Linq;

namespace MeldeRo.Traces.Core;

/// <summary>
/// Marker of the Trace BC's domain events.
/// </summary>
public interface ITraceInfoEvent { }

/// <summary>
/// Domain event records for Trace BC.
/// All pure BC events are prefixed with "TraceInfo" (ITraceInfoEvent).
/// </summary>
public static class TraceEvents
{
    public record TraceInfoCreated(
        Guid Id,
        string ProductLine,
        string WorkOrderCode,
        string ProductCode,
        string PIN) : ITraceInfoEvent
    {
        /// <summary>
        /// Sets every field to an empty Guid or an empty string, so a default instance holds no
        /// null strings.
        /// </summary>
        public TraceInfoCreated()
            :this(Guid.Empty, "", "", "", ""){}

        /// <summary>
        /// Copies the five values from the given TraceInfo, and the trace's Id becomes the event's
        /// Id.
        /// </summary>
        public TraceInfoCreated(TraceInfo traceinfo)
            :this(traceinfo.Id, traceinfo.ProductLine, traceinfo.WorkOrderCode, traceinfo.ProductCode, traceinfo.PIN){}
    }

    /// <summary>
    /// Holds only the trace Id and the newly bound PIN.
    /// </summary>
    public record TraceInfoPinBound(Guid TraceInfoId, string PIN) : ITraceInfoEvent;

    public record TraceInfoBomItemAdded(
        Guid TraceInfoId,
        string PIN,
        Guid TraceBomItemId,
        string BomItemCode,
        string StationCode,
        string ActivityCode,
        string ActivityKind,
        string ActivityName,
        string SKU,
        decimal Consumption) : ITraceInfoEvent
    {
        /// <summary>
        /// The defaults are empty Guids, empty strings and a consumption of 0m.
        /// </summary>
        public TraceInfoBomItemAdded():this(
            Guid.Empty,
            "",
            Guid.Empty,
            "",
            "",
            "",
            "",
            "",
            "",
            0m){}

        /// <summary>
        /// The ids and PIN come from the trace and the rest comes from the BOM item, whose Station
        /// fills StationCode. This event has no OperationCode, unlike the removed and updated
        /// records.
        /// </summary>
        public TraceInfoBomItemAdded(TraceInfo tr, TraceBomItem item):this(
            tr.Id,
            tr.PIN,
            item.Id,
            item.BomItemCode,
            item.Station,
            item.ActivityCode,
            item.ActivityKind,
            item.ActivityName,
            item.SKU,
            item.Consumption){}
    };

    /// <summary>
    /// Has the same fields as the updated record below, including OperationCode, which the added
    /// event lacks.
    /// </summary>
    public record TraceInfoBomItemRemoved(
        Guid TraceInfoId,
        string PIN,
        Guid TraceBomItemId,
        string BomItemCode,
        string OperationCode,
        string StationCode,
        string ActivityCode,
        string ActivityKind,
        string ActivityName,
        string SKU,
        decimal Consumption) : ITraceInfoEvent { }

    public record TraceInfoBomItemUpdated(
        Guid TraceInfoId,
        string PIN,
        Guid TraceBomItemId,
        string BomItemCode,
        string OperationCode,
        string StationCode,
        string ActivityCode,
        string ActivityKind,
        string ActivityName,
        string SKU,
        decimal Consumption) : ITraceInfoEvent { }

    public record TraceInfoProcItemAdded(
        Guid TraceInfoId,
        string PIN,
        Guid TraceProcItemId,
        string OperationCode,
        string StationCode,
        string ActivityCode,
        string ActivityKind,
        string ActivityName,
        string Key,
        JToken Value) : ITraceInfoEvent
    {
        /// <summary>
        /// Value defaults to a JSON null token, not a null reference.
        /// </summary>
        public TraceInfoProcItemAdded():this(
            Guid.Empty,
            "",
            Guid.Empty,
            "",
            "",
            "",
            "",
            "",
            "",
            JValue.CreateNull()){}

        /// <summary>
        /// A null ActivityCode, ActivityKind or ActivityName becomes an empty string. Operation,
        /// Station, Key and Value are copied unchanged.
        /// </summary>
        public TraceInfoProcItemAdded(TraceInfo tr, TraceProcItem item):this(
            tr.Id,
            tr.PIN,
            item.Id,
            item.Operation,
            item.Station,
            item.ActivityCode ?? "",
            item.ActivityKind ?? "",
            item.ActivityName ?? "",
            item.Key,
            item.Value){}
    }

    public record TraceInfoProcItemRemoved(
        Guid TraceInfoId,
        string PIN,
        Guid TraceProcItemId,
        string OperationCode,
        string StationCode,
        string ActivityCode,
        string ActivityKind,
        string ActivityName,
        string Key,
        JToken Value) : ITraceInfoEvent { }

    public record TraceInfoProcItemUpdated(
        Guid TraceInfoId,
        string PIN,
        Guid TraceProcItemId,
        string OperationCode,
        string StationCode,
        string ActivityCode,
        string ActivityKind,
        string ActivityName,
        string Key,
        JToken Value) : ITraceInfoEvent { }

    /// <summary>
    /// IsNg holds the new state of the flag.
    /// </summary>
    public record TraceInfoIsNgStateChanged(
        Guid TraceInfoId,
        string PIN,
        bool IsNg) : ITraceInfoEvent { }

    /// <summary>
    /// IsDestroyed holds the new state of the flag.
    /// </summary>
    public record TraceInfoIsDestroyedStatusChanged(
        Guid TraceInfoId,
        string PIN,
        bool IsDestroyed) : ITraceInfoEvent { }
}

/*
 * Immutable trace-info event carrying the trace's id and PIN plus a BOM item's id, codes, SKU and
 * consumption.
 */
namespace MeldeRo.Traces.Core;

public record TraceInfoBomItemRemoved(
    Guid TraceInfoId,
    string PIN,
    Guid TraceBomItemId,
    string BomItemCode,
    string StationCode,
    string ActivityCode,
    string SKU,
    decimal Consumption
) : ITraceInfoEvent;

/*
 * Same fields as the BOM-item removal event: trace id, PIN, BOM item id and codes, SKU and
 * consumption.
 */
namespace MeldeRo.Traces.Core;

public record TraceInfoBomItemUpdated(
    Guid TraceInfoId,
    string PIN,
    Guid TraceBomItemId,
    string BomItemCode,
    string StationCode,
    string ActivityCode,
    string SKU,
    decimal Consumption
) : ITraceInfoEvent;

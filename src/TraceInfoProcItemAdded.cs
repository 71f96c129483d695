/*
 * Trace-info event recording a key and JSON value for a process item at a station and activity.
 */
using Newtonsoft.Json.Linq;

namespace MeldeRo.Traces.Core;

public record TraceInfoProcItemAdded(
    Guid TraceInfoId,
    string PIN,
    Guid TraceProcItemId,   // Weak Ref
    string StationCode,     // Dependency
    string ActivityCode,    // Dependency
    string Key,
    JToken Value
) : ITraceInfoEvent
{
    /// <summary>
    /// Parameterless form fills every field with defaults, but Value gets a JSON null token rather
    /// than a null reference.
    /// </summary>
    public TraceInfoProcItemAdded() : this(default, default!, default, default!, default!, default!, JToken.Parse("null")) { }
    /// <summary>
    /// Copies ids and PIN from the trace and item; item.Station feeds StationCode, and a null
    /// ActivityCode becomes "".
    /// </summary>
    public TraceInfoProcItemAdded(TraceInfo tr, TraceProcItem item)
        : this(tr.Id, tr.PIN, item.Id, item.Station, item.ActivityCode ?? "", item.Key, item.Value)
    { }
}

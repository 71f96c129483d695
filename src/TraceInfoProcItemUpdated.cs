/*
 * Immutable event record carrying one key's new JSON value for a trace info's process item, tagged
 * with its station and activity codes.
 */
using Newtonsoft.Json.Linq;

namespace MeldeRo.Traces.Core;

public record TraceInfoProcItemUpdated(
        Guid TraceInfoId,
        string PIN,
        Guid TraceProcItemId,
        string StationCode,
        string ActivityCode,
        string Key,
        JToken Value
    ) : ITraceInfoEvent
{
}

/*
 * Counterpart of the process-item added event with identical fields, including the JSON Value and
 * the trace's PIN.
 */
using Newtonsoft.Json.Linq;

namespace MeldeRo.Traces.Core;

public record TraceInfoProcItemRemoved(
    Guid TraceInfoId,
    string PIN,
    Guid TraceProcItemId,   // Weak Ref
    string StationCode,     // Dependency
    string ActivityCode,    // Dependency
    string Key,
    JToken Value
) : ITraceInfoEvent;

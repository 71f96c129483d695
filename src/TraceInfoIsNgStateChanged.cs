/*
 * Immutable event record reporting a trace info's new NG flag, identified by id and PIN.
 */
namespace MeldeRo.Traces.Core;

public record TraceInfoIsNgStateChanged(
        Guid TraceInfoId
        , string PIN
        , bool IsNg) : ITraceInfoEvent
{
}

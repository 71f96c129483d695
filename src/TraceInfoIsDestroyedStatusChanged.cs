/*
 * Immutable event record reporting a trace info's new destroyed status, identified by id and PIN.
 */
namespace MeldeRo.Traces.Core;

public record TraceInfoIsDestroyedStatusChanged(
        Guid TraceInfoId
        , string PIN
        , bool IsDestroyed) : ITraceInfoEvent
{
}

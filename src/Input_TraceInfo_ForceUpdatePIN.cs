/*
 * Bundles a trace info identifier with a PIN string as one immutable input value.
 */
using System;

namespace MeldeRo.Traces.Core;

public record Input_TraceInfo_ForceUpdatePIN(Guid TraceInfoId, string PIN);

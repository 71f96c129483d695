/*
 * Records pair a trace BOM item, process item or trace info with its event, and one helper builds
 * a localized not-found error.
 */
using Microsoft.Extensions.Localization;
using StdUnit.Zero.Core;

namespace MeldeRo.Traces.Core;

public record CmdSucc_TraceBomItem(TraceBomItem TraceBomItem, ITraceInfoEvent Event);
public record CmdSucc_TraceProcItem(TraceProcItem TraceProcItem, ITraceInfoEvent Event);
public record CmdSucc_TraceInfo(TraceInfo TraceInfo, ITraceInfoEvent Event);

public static class TraceInfoCmds
{
  /// <summary>
  /// The error code is "404", and the condition is passed as the argument to the localized message.
  /// </summary>
  public static IDomainErr CreateTraceInfoNotFound(IStringLocalizer localizer, string condition) => new DummyErr("404", localizer[TraceInfoLocalizationDefines.指定的追溯信息不存在, condition]);
}

/*
 * Holds one command's inputs as an immutable record with value equality.
 */
namespace MeldeRo.Traces.Core;

/// <summary>
/// Consumption is a decimal, so quantities avoid binary rounding.
/// </summary>
public record CmdArg_TraceInfo_AddBomItem(TraceInfo TraceInfo, string StationCode, string StationMirror, string ActivityCode, BomRecipeItem Recipe, string TraceType, string SKU, decimal Consumption, string UploadCode);

using Microsoft.Extensions.Localization;
using Microsoft.FSharp.Core;
using Itminus.FSharpExtensions;

namespace MeldeRo.Traces.Core;

/// <summary>
/// 通过唯一码更新物料信息
/// </summary>
public record Input_TraceInfo_UpdateBomItem_UsingPIN
(
    string PIN,
    string OperationCode,
    string StationCode,
    string ActivityCode,
    string BomItemCode,
    string SKU,
    decimal Consumption,
    string Description
);

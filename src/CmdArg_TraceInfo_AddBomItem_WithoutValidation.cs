/*
 * Adds a BOM item to a trace with no quota check, so Execute always returns Ok. The BOM item code
 * and description come straight from the command rather than from a recipe.
 */
namespace MeldeRo.Traces.Core;

using System;
using Microsoft.Extensions.Localization;
using StdUnit.Zero.Core;
using Itminus.FSharpExtensions;
using MeldeRo.Traces.Core;

// 过站活动 - 添加 BOM 组装项 (无验证)
public record CmdArg_TraceInfo_AddBomItem_WithoutValidation(
    TraceInfo TraceInfo, 
    string OperationCode,
    string StationCode, 
    string ActivityCode, 
    string ActivityKind, 
    string ActivityName, 
    string BomItemCode,
    string TraceType,
    string SKU,
    decimal Consumption,
    string UploadCode,
    string Description
)
{
    public FSharpResult<TraceBomItem, IDomainErr> Execute(IStringLocalizer localizer)
    {    
        // No recipe supplies these values, so BomId stays null and Quota is set to -1, where the
        // validated command copies both from its recipe.
        var item = new TraceBomItem(){
                TraceInfoId = this.TraceInfo.Id,
                TraceInfo = this.TraceInfo,
                Operation = this.OperationCode,
                Station = this.StationCode,
                ActivityCode = this.ActivityCode,
                ActivityKind = this.ActivityKind,
                ActivityName = this.ActivityName,
                BomItemCode = this.BomItemCode,
                Description = this.Description,
                BomId = null,
                Quota = -1,
                TraceType = this.TraceType,
                SKU = this.SKU,
                Consumption = this.Consumption,
                UploadCode = this.UploadCode,
                CreatedAt = DateTimeOffset.UtcNow
            };
        // Existing consumption for this code is never summed, so the trace can collect any total
        // for it.
        this.TraceInfo.BomItems.Add(item);
        return item.ZOk();
    }       
}

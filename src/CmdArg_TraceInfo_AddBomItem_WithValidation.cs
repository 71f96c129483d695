/*
 * Records a BOM assembly item on a trace, but only if it stays within the recipe's quota. Execute
 * sums the consumption already logged on the trace for the recipe's BOM item code and adds the
 * requested amount. If that total is over the quota, it returns a localized "400" error. Otherwise
 * it builds the item from the command and recipe fields, appends it to the trace's BomItems, and
 * returns it as Ok.
 */
namespace MeldeRo.Traces.Core;

using System;
using Microsoft.Extensions.Localization;
using StdUnit.Zero.Core;
using Itminus.FSharpExtensions;
using MeldeRo.Traces.Core;
using System.Linq;

// 过站活动 - 添加 BOM 组装项
public record CmdArg_TraceInfo_AddBomItem_WithValidation(
    TraceInfo TraceInfo, 
    string OperationCode,
    string StationCode, 
    string ActivityCode, 
    string ActivityKind, 
    string ActivityName, 
    BomRecipeItem Recipe,
    string TraceType,
    string SKU,
    decimal Consumption,
    string UploadCode  
)
{
    // 检查配额
    public FSharpResult<TraceBomItem, IDomainErr> Execute(IStringLocalizer localizer)
    {
        // Only items that GetBomItems returns for this recipe's BomItemCode are counted, and an
        // empty set sums to 0.
        var total = (from i in this.TraceInfo.GetBomItems(this.Recipe.BomItemCode)
                            select i.Consumption).Sum();
        // Only a strictly greater total is rejected, so exactly reaching the quota is allowed:
        // quota 10, total 7, consumption 3 passes, while consumption 4 gives 11 and fails.
        var quotaExceeded = total + this.Consumption > this.Recipe.Quota; 
        if (quotaExceeded)
        {
            // The quota, the current total and the requested consumption are passed to the message
            // in that order, and the trace is left unchanged.
            return new DummyErr("400", 
                localizer[TraceInfoLocalizationDefines.物料装配项_超过配额, this.Recipe.Quota, total, this.Consumption]
                ).ZErr<TraceBomItem>();
        }
        var item = new TraceBomItem(){
                TraceInfoId = this.TraceInfo.Id,
                TraceInfo = this.TraceInfo,
                Operation = this.OperationCode,
                Station = this.StationCode,
                ActivityCode = this.ActivityCode,
                ActivityKind = this.ActivityKind,
                ActivityName = this.ActivityName,
                BomItemCode = this.Recipe.BomItemCode,
                Description = this.Recipe.Description,
                BomId = this.Recipe.BomId,
                Quota = this.Recipe.Quota,
                TraceType = this.TraceType,
                SKU = this.SKU,
                Consumption = this.Consumption,
                UploadCode = this.UploadCode,
                CreatedAt = DateTimeOffset.UtcNow
            };
        // The item is linked to the trace through TraceInfo and TraceInfoId and is also added to
        // the trace's own collection.
        this.TraceInfo.BomItems.Add(item);
        return item.ZOk();
    }       
}

/*
 * Validates and applies an edit to a trace BOM item. A deleted item yields a 400 domain error.
 * Otherwise the item's SKU, consumption and description are set from the command, and the item is
 * returned with an update event.
 */
#nullable enable
using StdUnit.Zero.Core;
using Microsoft.FSharp.Core;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;
using Itminus.FSharpExtensions; 
using MeldeRo.Traces.Core;
namespace MeldeRo.Traces.Core;

public record CmdArg_TraceInfo_UpdateBomItem(TraceInfo TraceInfo, TraceBomItem OldBomItem, string SKU, decimal Consumption, string? Description) {

    public FSharpResult<CmdSucc_TraceBomItem, IDomainErr> Execute(IStringLocalizer localizer) {
        var info = this.TraceInfo;
        var bomitem = this.OldBomItem;

        // The deleted check runs before any assignment, so a rejected command leaves the item
        // untouched.
        if (bomitem.IsDeleted) {
            // The item id is passed to the localizer as a format argument for the deleted-item
            // message.
            return IDomainFShaprExtensions.ZErr<CmdSucc_TraceBomItem>(
                new DummyErr(
                    code: "400",
                    desc: localizer[TraceInfoLocalizationDefines.物料装配项_已被删除, $"id={bomitem.Id}"]
                ));
        }

        bomitem.SKU = this.SKU;
        bomitem.Consumption = this.Consumption;
        // A null Description is assigned as is, clearing any previous value.
        bomitem.Description = this.Description;

        // Built after the assignments so SKU and Consumption carry the updated values;
        // Description is not included in the event.
        var e = new TraceEvents.TraceInfoBomItemUpdated(
            TraceInfoId: info.Id,
            PIN: info.PIN,
            TraceBomItemId: bomitem.Id,
            BomItemCode: bomitem.BomItemCode,
            OperationCode: bomitem.Operation,
            StationCode: bomitem.Station,
            ActivityCode: bomitem.ActivityCode,
            ActivityKind: bomitem.ActivityKind,
            ActivityName: bomitem.ActivityName,
            SKU: bomitem.SKU,
            Consumption: bomitem.Consumption
        );

        // Success returns the same modified item object with the event; nothing here persists
        // either.
        return IDomainFShaprExtensions.ZOk(
            new CmdSucc_TraceBomItem(
                bomitem,
                e
            )
        );
    }
}

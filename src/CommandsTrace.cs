/*
 * Command records that change a TraceInfo and its BOM and process items in memory. Each Execute
 * returns an FSharpResult holding either the changed entity or an IDomainErr, and most commands
 * also return a TraceEvents event. Removals are soft: they set IsDeleted and DeletedAt, and a
 * repeated removal still succeeds with its event. Adding a process item first checks for live
 * duplicates and then either rejects the add or soft-deletes them. No code here saves the changes.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json.Linq;
using StdUnit.Zero.Core;
using Itminus.FSharpExtensions;

namespace MeldeRo.Traces.Core;

public record CmdArg_TraceInfo_RemoveBomItem(TraceInfo TraceInfo, TraceBomItem ProdBomItem){
    public FSharpResult<CmdSucc_TraceBomItem, IDomainErr> Execute(IStringLocalizer localizer){
        var (_,bomItem) = this;
        // The event is built before the deleted check, so it is returned whether or not this call
        // changes anything.
        var eve = new TraceEvents.TraceInfoBomItemRemoved(
            TraceInfo.Id, TraceInfo.PIN, 
            bomItem.Id, bomItem.BomItemCode, bomItem.Operation, bomItem.Station, bomItem.ActivityCode, bomItem.ActivityKind, bomItem.ActivityName,
            bomItem.SKU, bomItem.Consumption
        );
        var result = new CmdSucc_TraceBomItem(bomItem, eve);
        // An item that is already deleted keeps its first DeletedAt, because the method returns
        // here before overwriting it.
        if(bomItem.IsDeleted){
            return result.ZOk();
        }
        bomItem.IsDeleted = true;
        bomItem.DeletedAt = DateTimeOffset.UtcNow;

        return result.ZOk();
    }
}

public record CmdArg_TraceInfo_AddProcItem(TraceInfo TraceInfo, string Operation, string Station, string ActivityCode, string ActivityKind, string ActivityName, string Key, JToken Value, string UploadCode, bool DeleteExisting){
    public FSharpResult<TraceProcItem, IDomainErr> Execute(IStringLocalizer localizer){
        var traceInfo = this.TraceInfo;
        var station = this.Station;
        var key = this.Key;

        // Duplicates match on Operation, ActivityCode and Key, not Station. A key already sent by
        // another station of the same operation still counts as a duplicate. Deleted items are
        // skipped.
        var existing = traceInfo.ProcItems.Where(i=> i.IsDeleted == false && i.Operation == this.Operation && i.ActivityCode == this.ActivityCode && i.Key == key).ToList();
        if (existing.Count > 0){
            if(!this.DeleteExisting){                
                // The message shows the station of the first duplicate next to the requesting
                // station and the key.
                var errMsg = localizer[TraceInfoLocalizationDefines.过程信息项_重复添加过程信息, existing[0].Station, station, key].Value;
                return new DummyErr("400", errMsg).ZErr<TraceProcItem>();
            }
            else {
                // Every live match is soft-deleted, so the item added below becomes the only live
                // one for this key.
                foreach (var item in existing)
                {
                    item.IsDeleted = true;
                    item.DeletedAt = DateTimeOffset.UtcNow;
                }
            }
        }

        // The item is linked by both the TraceInfo reference and TraceInfoId. It is added to
        // ProcItems so it belongs to the same aggregate.
        var newItem = new TraceProcItem {
            TraceInfo = traceInfo,
            TraceInfoId = traceInfo.Id,
            Operation = this.Operation,
            Station = this.Station,
            ActivityCode = this.ActivityCode,
            ActivityKind = this.ActivityKind,
            ActivityName = this.ActivityName,
            Key = this.Key,
            Value = this.Value,
            UploadCode = this.UploadCode,
            CreatedAt = DateTimeOffset.UtcNow,
        };
        traceInfo.ProcItems.Add(newItem);

        // Unlike the other commands, this returns the bare item with no event.
        return newItem.ToOkResult<TraceProcItem, IDomainErr>();
    }
}

public record CmdArg_TraceInfo_RemoveProcItem(TraceInfo TraceInfo, TraceProcItem ProdProcItem){
    public FSharpResult<CmdSucc_TraceProcItem, IDomainErr> Execute(IStringLocalizer localizer){
        var (traceInfo,procitem) = this;
        // A null Value becomes an empty JObject in the event, and null activity fields become
        // empty strings.
        var eve = new TraceEvents.TraceInfoProcItemRemoved(
            traceInfo.Id, traceInfo.PIN, 
            procitem.Id, procitem.Operation, procitem.Station, procitem.ActivityCode??string.Empty, procitem.ActivityKind??string.Empty, procitem.ActivityName??string.Empty, 
            procitem.Key, procitem.Value??new JObject()
        );
        var result = new CmdSucc_TraceProcItem(procitem, eve);
        if(procitem.IsDeleted){
            return result.ZOk();
        }
        procitem.IsDeleted = true;
        procitem.DeletedAt = DateTimeOffset.UtcNow;

        return result.ZOk();
    }
}

public record CmdArg_BomRecipe_AddMain(string BomCode, string? Description){
    /// <summary>
    /// AddBomRecipe, called on this record, does all the work.
    /// </summary>
    public FSharpResult<CmdSucc_BomRecipe, IDomainErr> Execute(IStringLocalizer localizer) => this.AddBomRecipe(localizer);
}

public record CmdArg_TraceInfo_BindPIN(TraceInfo TraceInfo, string PIN, bool forceUpdate){
    public FSharpResult<CmdSucc_TraceInfo, IDomainErr> Execute(IStringLocalizer localizer){
        var traceInfo = this.TraceInfo;
        // A bound PIN is only replaced when forced; otherwise nothing changes.
        if(!string.IsNullOrEmpty(traceInfo.PIN) && !forceUpdate){
            // The message shows the PIN that is already bound and the PIN that was requested.
            var errMsg = localizer[TraceInfoLocalizationDefines.追溯信息_已经绑定过PIN, traceInfo.PIN, this.PIN].Value;
            return new DummyErr("400", errMsg).ZErr<CmdSucc_TraceInfo>();
        }
        // This is reached when no PIN is bound yet or forceUpdate is set. The event carries the
        // PIN that is now stored.
        traceInfo.PIN = this.PIN;
        return new CmdSucc_TraceInfo(traceInfo, new TraceEvents.TraceInfoPinBound(traceInfo.Id, traceInfo.PIN)).ZOk();
    }
}

public record CmdArg_TraceInfo_ForceOkNg(TraceInfo TraceInfo, bool IsNg, string NgReason){
    public FSharpResult<CmdSucc_TraceInfo, IDomainErr> Execute(){
        var traceInfo = this.TraceInfo;
        // Both fields are set as given, so a reason can be stored with IsNg false. The event
        // carries only the flag.
        traceInfo.IsNg = this.IsNg;
        traceInfo.NgReason = this.NgReason;
        return new CmdSucc_TraceInfo(traceInfo, new TraceEvents.TraceInfoIsNgStateChanged(traceInfo.Id, traceInfo.PIN, traceInfo.IsNg)).ZOk();
    }
}

public record CmdArg_TraceInfo_ForceDestroyed(TraceInfo TraceInfo, bool Destroyed){
    public FSharpResult<CmdSucc_TraceInfo, IDomainErr> Execute(){
        var traceInfo = this.TraceInfo;
        // The flag can be set or cleared, and the event is raised even when the value does not
        // change.
        traceInfo.IsDestroyed = this.Destroyed;
        return new CmdSucc_TraceInfo(traceInfo, new TraceEvents.TraceInfoIsDestroyedStatusChanged(traceInfo.Id, traceInfo.PIN, traceInfo.IsDestroyed)).ZOk();
    }
}

public record CmdArg_TraceInfo_UpdateProcItem(TraceInfo TraceInfo, TraceProcItem ProcItem, JToken Value){
    public FSharpResult<CmdSucc_TraceProcItem, IDomainErr> Execute(IStringLocalizer localizer){
        var (traceInfo, procitem, value) = this;
        // The value is assigned first so that the event below carries the new value.
        procitem.Value = value;
        // Null activity fields become empty strings, as in the remove command.
        var eve = new TraceEvents.TraceInfoProcItemUpdated(
            traceInfo.Id, traceInfo.PIN,
            procitem.Id, procitem.Operation, procitem.Station, procitem.ActivityCode??string.Empty, procitem.ActivityKind??string.Empty, procitem.ActivityName??string.Empty,
            procitem.Key, procitem.Value
        );
        return new CmdSucc_TraceProcItem(procitem, eve).ZOk();
    }
}

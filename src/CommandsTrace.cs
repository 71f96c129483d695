using System;
using System.Linq;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json.Linq;
using StdUnit.Zero.Core;
using Itminus.FSharpExtensions;
using MeldeRo.Traces.Core.API.BomItemDefines;
using MeldeRo.Traces.Core.API.ProcItemDefines;

namespace MeldeRo.Traces.Core;

public record CmdArg_TraceInfo_RemoveBomItem(TraceInfo TraceInfo, TraceBomItem ProdBomItem){
    public FSharpResult<CmdSucc_TraceBomItem, IDomainErr> Execute(IStringLocalizer localizer){
        var (_,bomItem) = this;
        var eve = new TraceEvents.TraceInfoBomItemRemoved(
            TraceInfo.Id, TraceInfo.PIN, 
            bomItem.Id, bomItem.BomItemCode, bomItem.Operation, bomItem.Station, bomItem.ActivityCode, bomItem.ActivityKind, bomItem.ActivityName,
            bomItem.SKU, bomItem.Consumption
        );
        var result = new CmdSucc_TraceBomItem(bomItem, eve);
        // Removing an already deleted item still succeeds with the same event and keeps its first
        // DeletedAt.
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
        var arg = this;
        var traceInfo = arg.TraceInfo;
        var station = arg.Station;
        var key = arg.Key;

        // Duplicates are matched on Operation, ActivityCode and Key among live items only, so the
        // same key at another station still counts as a duplicate.
        var existing = traceInfo.ProcItems.Where(i=> i.IsDeleted == false && i.Operation == arg.Operation && i.ActivityCode == arg.ActivityCode && i.Key == key).ToList();
        if (existing.Count > 0){
            if(!arg.DeleteExisting){                
                var errMsg = localizer[TraceInfoLocalizationDefines.过程信息项_重复添加过程信息, station, arg.Station, key].Value;
                return (new DummyErr("400", errMsg) as IDomainErr).ZErr<TraceProcItem>();
            }
            else {
                // Every live duplicate is soft-deleted before the new item is added, leaving one
                // live item per key.
                foreach (var item in existing)
                {
                    item.IsDeleted = true;
                    item.DeletedAt = DateTimeOffset.UtcNow;
                }
            }
        }

        var newItem = new TraceProcItem {
            TraceInfo = traceInfo,
            TraceInfoId = traceInfo.Id,
            Operation = arg.Operation,
            Station = arg.Station,
            ActivityCode = arg.ActivityCode,
            ActivityKind = arg.ActivityKind,
            ActivityName = arg.ActivityName,
            Key = arg.Key,
            Value = arg.Value,
            UploadCode = arg.UploadCode,
            CreatedAt = DateTimeOffset.UtcNow,
        };
        traceInfo.ProcItems.Add(newItem);

        return newItem.ToOkResult<TraceProcItem, IDomainErr>();
    }
}

public record CmdArg_TraceInfo_RemoveProcItem(TraceInfo TraceInfo, TraceProcItem ProdProcItem){
    public FSharpResult<CmdSucc_TraceProcItem, IDomainErr> Execute(IStringLocalizer localizer){
        var (traceInfo,procitem) = this;
        // Null activity fields become empty strings and a null Value becomes an empty JObject, so
        // the event never gets nulls there.
        var eve = new TraceEvents.TraceInfoProcItemRemoved(
            traceInfo.Id, traceInfo.PIN, 
            procitem.Id, procitem.Operation, procitem.Station, procitem.ActivityCode??string.Empty, procitem.ActivityKind??string.Empty, procitem.ActivityName??string.Empty, 
            procitem.Key, procitem.Value??new JObject()
        );
        var result = new CmdSucc_TraceProcItem(procitem, eve);
        // Removing an already deleted item still succeeds with the same event and keeps its first
        // DeletedAt.
        if(procitem.IsDeleted){
            return result.ZOk();
        }
        procitem.IsDeleted = true;
        procitem.DeletedAt = DateTimeOffset.UtcNow;

        return result.ZOk();
    }
}

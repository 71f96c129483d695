using System;

namespace MeldeRo.Traces.Core
{
    // ====== TraceInfo BomItems ======

    public record Input_TraceInfo_AddBomItem_UsingPIN(
        string PIN,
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
        string? Description = null
    );

    /// <summary>
    /// Removal names the trace and the entry by id, not by PIN and station.
    /// </summary>
    public record Input_TraceInfo_RemoveBomItem(
        Guid TraceInfoId,
        Guid BomItemId
    );

    /// <summary>
    /// Value is a JToken, so it may hold any JSON shape, not only a number.
    /// </summary>
    public record Input_TraceInfo_AddProcItem(
        string PIN,
        string OperationCode,
        string Station,
        string ActivityCode,
        string ActivityKind,
        string ActivityName,
        string Key,
        Newtonsoft.Json.Linq.JToken Value,
        string UploadCode,
        bool DeleteExisting
    );
}

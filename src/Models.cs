/*
 * Declares immutable input records for BOM recipe and trace-info operations. Each is a positional
 * record with value equality and no logic of its own. Traces are addressed by a Guid TraceInfoId
 * or, in some records, by a PIN string, while BOM recipes use an int id.
 */
using System;

namespace MeldeRo.Traces.Core
{
    // ====== BomRecipe ======

    public record Input_BomRecipe_AddMain(string BomCode, string? Description);

    /// <summary>
    /// Quota is a decimal, so fractional amounts keep exact base-10 values.
    /// </summary>
    public record Input_BomRecipe_AddItem(
        int BomRecipeId,
        string BomRecipeItemCode,
        string? MaterialCode,
        string? MaterialName,
        string? MeasureUnit,
        decimal Quota,
        string Description,
        string GroupName
    );

    // ====== TraceInfo ======

    public record Input_TraceInfo_AddMain(string ProductLineCode, string ProductCode, string BomCode);

    /// <summary>
    /// Pairs a trace id with a PIN, the key that the PIN-based records use.
    /// </summary>
    public record Input_TraceInfo_BindPIN(Guid TraceInfoId, string PIN);

    public record Input_TraceInfo_ForceOkNg(Guid TraceInfoId, bool IsNg, string NgReason);

    public record Input_TraceInfo_ForceDestroyed(Guid TraceInfoId, bool Destroyed);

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
    /// Carries the same fields as the PIN-based variant above, but locates the trace by
    /// TraceInfoId.
    /// </summary>
    public record Input_TraceInfo_AddBomItem(
        Guid TraceInfoId,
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

    public record Input_TraceInfo_RemoveBomItem(
        Guid TraceInfoId,
        Guid BomItemId
    );

    /// <summary>
    /// Value is a JToken, so it can hold any JSON shape, such as a scalar, an object or an array.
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

    public record Input_TraceInfo_RemoveProcItem(Guid TraceInfoId, Guid ProcItemId);

    /// <summary>
    /// Only the Value field can be changed here.
    /// </summary>
    public record Input_TraceInfo_UpdateProcItem(Guid TraceInfoId, Guid ProcItemId, Newtonsoft.Json.Linq.JToken Value);
}

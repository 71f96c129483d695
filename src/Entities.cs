/*
 * Three mutable classes hold one unit's trace: TraceInfo owns the BomItems and ProcItems lists,
 * and each item points back through TraceInfoId and TraceInfo. Removing an item sets IsDeleted and
 * DeletedAt while the item stays in its list, as the tests check, so readers must skip deleted
 * items.
 */
using Newtonsoft.Json.Linq;

namespace MeldeRo.Traces.Core.Entities;

/// <summary>
/// The trace record of one produced unit, with the BOM it consumed and its process data.
/// </summary>
public class TraceInfo
{
    /// <summary>
    /// Guid.Empty until the repository's AddAsync sets it.
    /// </summary>
    public Guid Id { get; set; }
    public string ProductLine { get; set; } = "";
    public string WorkOrderCode { get; set; } = "";
    public string ProductCode { get; set; } = "";
    /// <summary>
    /// Empty until a PIN is bound. Binding a second PIN needs the force input.
    /// </summary>
    public string PIN { get; set; } = "";
    public int BomRecipeId { get; set; }
    /// <summary>
    /// Set to the recipe object itself when the trace is created; CreateTrace asserts it is the
    /// same instance.
    /// </summary>
    public BomRecipe? BomRecipe { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public bool IsNg { get; set; }
    public string NgReason { get; set; } = "";
    public bool IsDestroyed { get; set; }
    public IList<TraceBomItem> BomItems { get; set; } = new List<TraceBomItem>();
    public IList<TraceProcItem> ProcItems { get; set; } = new List<TraceProcItem>();
}

public class TraceBomItem
{
    public Guid Id { get; set; }
    public Guid TraceInfoId { get; set; }
    public TraceInfo TraceInfo { get; set; } = default!;
    public string Operation { get; set; } = "";
    public string Station { get; set; } = "";
    public string ActivityCode { get; set; } = "";
    public string ActivityKind { get; set; } = "";
    public string ActivityName { get; set; } = "";
    public string BomItemCode { get; set; } = "";
    public string? Description { get; set; }
    /// <summary>
    /// The recipe id the entry was checked against. It is null, and Quota is -1, when BOM item
    /// validation is turned off.
    /// </summary>
    public int? BomId { get; set; }
    public decimal Quota { get; set; }
    public string TraceType { get; set; } = "";
    public string SKU { get; set; } = "";
    /// <summary>
    /// A requested consumption of 0 is stored as the recipe quota. For example SCREW, quota 2,
    /// records 2.
    /// </summary>
    public decimal Consumption { get; set; }
    public string UploadCode { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public DateTimeOffset? DeletedAt { get; set; }
}

public class TraceProcItem
{
    public Guid Id { get; set; }
    public Guid TraceInfoId { get; set; }
    public TraceInfo TraceInfo { get; set; } = default!;
    public string Operation { get; set; } = "";
    public string Station { get; set; } = "";
    public string ActivityCode { get; set; } = "";
    public string ActivityKind { get; set; } = "";
    public string ActivityName { get; set; } = "";
    public string Key { get; set; } = "";
    /// <summary>
    /// Starts as a JSON null token rather than a C# null, so calls such as
    /// ToString(Formatting.None) work on a fresh item.
    /// </summary>
    public JToken Value { get; set; } = JValue.CreateNull();
    public string UploadCode { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public DateTimeOffset? DeletedAt { get; set; }
}

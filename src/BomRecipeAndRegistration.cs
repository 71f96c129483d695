/*
 * Models a bill-of-materials recipe and its line items, with helpers that create, edit and
 * soft-delete items, plus the dependency-injection setup for the trace core. MakeNew starts a
 * recipe in Draft with an empty item list, and AddItem links each new item to its recipe by both
 * id and reference before appending it. Deleting an item never takes it out of the recipe's list;
 * it only sets IsDeleted, so readers must filter on that flag. AddTraceCore creates a
 * TraceOptionsBuilder, whose constructor registers the business services and TraceSettings
 * options, then runs the caller's configuration callback.
 */
namespace MeldeRo.Traces.Core;

using global::StdUnit.Zero.Core;
using Microsoft.FSharp.Core;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

public record CmdArg_BomRecipe_RemoveItem(BomRecipe Recipe, BomRecipeItem BomRecipeItem)
{
    /// <summary>
    /// Soft-deletes the item and stamps DeletedAt in UTC. An item that is already deleted is
    /// returned as it is, with its first timestamp kept, so repeated calls still return Ok. The
    /// item stays in Recipe.Items.
    /// </summary>
    public FSharpResult<BomRecipeItem, IDomainErr> Execute(IStringLocalizer localizer)
    {
        var bomItem = BomRecipeItem;

        if (bomItem.IsDeleted)
        {
            return IDomainFShaprExtensions.ZOk(bomItem);
        }

        bomItem.IsDeleted = true;
        bomItem.DeletedAt = DateTimeOffset.UtcNow;

        return IDomainFShaprExtensions.ZOk(bomItem);
    }
}
public class BomRecipe
{
    public int Id { get; set; }
    public string BomCode { get; set; } = default!;

    public string Description { get; set; } = "";
    public BomRecipeStatus Status { get; set; }

    public IList<BomRecipeItem> Items { get; set; } = new List<BomRecipeItem>();

    public static BomRecipe MakeNew(string bomCode, string description)
    {
        var bom = new BomRecipe
        {
            BomCode = bomCode,
            Description = description,
            Items = new List<BomRecipeItem>(),
            Status = BomRecipeStatus.Draft
        };

        return bom;
    }

}

public static class BomRecipeExtensions
{
    /// <summary>
    /// BomId is copied from bom.Id when the item is created, so for an unsaved recipe (Id 0) the
    /// item gets BomId 0 and only the Bom reference ties it to the recipe. Null description or
    /// groupName become empty strings, and DeletedAt is set to MinValue while the item is not
    /// deleted.
    /// </summary>
    public static BomRecipeItem AddItem(
        this BomRecipe bom,
        string itemCode,
        string matCode,
        string matName,
        string measureUnit,
        decimal amount,
        string? description = null,
        string? groupName = null
        )
    {
        var item = new BomRecipeItem()
        {
            BomItemCode = itemCode,
            MaterialCode = matCode,
            MaterialName = matName,
            MeasureUnit = measureUnit,
            BomId = bom.Id,
            Bom = bom,
            Quota = amount,
            Description = description ?? "",
            GroupName = groupName ?? "",
            CreatedAt = DateTimeOffset.UtcNow,
            IsDeleted = false,
            DeletedAt = DateTimeOffset.MinValue
        };

        // Items has a public setter, so a caller may have set it to null; this puts a new list
        // back before adding.
        bom.Items ??= new List<BomRecipeItem>();
        bom.Items.Add(item);

        return item;
    }

}

public class BomRecipeItem
{
    public int Id { get; set; }
    public int BomId { get; set; }
    public BomRecipe Bom { get; set; } = default!;

    public string BomItemCode { get; set; } = "";
    public string MaterialCode { get; set; } = String.Empty;
    public string MaterialName { get; set; } = String.Empty;
    public decimal Quota { get; set; }
    public string MeasureUnit { get; set; } = String.Empty;
    public string Description = "";
    public string GroupName { get; set; } = ""; 

    public DateTimeOffset CreatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public DateTimeOffset DeletedAt { get; set; }
}

public static class BomRecipeItemExtensions
{
    /// <summary>
    /// Overwrites Quota and replaces Description, so leaving description out clears the old text to
    /// an empty string instead of keeping it. Always returns Ok.
    /// </summary>
    public static FSharpResult<ValueTuple, string> Edit(
        this BomRecipeItem bomItem,
        decimal amount,
        string? description = null
    )
    {
        bomItem.Quota = amount;
        bomItem.Description = description ?? "";

        return Itminus.FSharpExtensions.FSharpResultFactory.ToOkResult<ValueTuple, string>(new ValueTuple());
    }

    public static FSharpResult<ValueTuple, string> Remove(
        this BomRecipeItem bomItem
    )
    {
        // Always returns Ok, even when the item was already deleted.
        bomItem.IsDeleted = true;

        return Itminus.FSharpExtensions.FSharpResultFactory.ToOkResult<ValueTuple, string>(new ValueTuple());
    }

}
public static class RecipeLocalizationDefines
{

    /// <summary>
    /// Format templates with {0} and {1} placeholders; the last two take the item code first, then
    /// the BomId.
    /// </summary>
    public static string BOM编码重复 = "BOM编码重复(BOM编码重复={0})";
    public static string 指定ID的BOM不存在 = "指定的BOM不存在(id={0})";
    public static string 指定的BOM子项不存在 = "指定的BOM子项不存在({0})";
    public static string 子项重复添加 = "指定子项已经存在，不可重复添加(子项编码={0}；BomId={1})";
    public static string 子项重复删除 = "指定子项已经删除，不可重复删除(子项编码={0}；BomId={1})";
}

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddTraceCore(
        this IServiceCollection services,
        Action<TraceOptionsBuilder>? build = null)
    {
        var builder = new TraceOptionsBuilder(services);

        // The callback runs after the constructor has registered the services, so it can add to or
        // override them through Services and Options before Build.
        build?.Invoke(builder);

        builder.Build();

        return services;
    }
}

public class TraceOptionsBuilder
{
    public TraceOptionsBuilder(IServiceCollection services)
    {
        Services = services;

        // Scoped lifetime gives one instance of each business service per DI scope.
        services.AddScoped<IBomRecipeBiz, BomRecipeBiz>();
        services.AddScoped<ITraceInfoBiz, TraceInfoBiz>();

        Options = services.AddOptions<TraceSettings>();
    }

    public IServiceCollection Services { get; }

    public OptionsBuilder<TraceSettings> Options { get; }

    public void Build()
    {
    }
}

public class TraceSettings
{
    /// <summary>
    /// Bound through the Options builder above; false unless configured.
    /// </summary>
    public bool DisableBomItemValidation { get; set; }
}

/*
 * Two list-backed repositories do the key handling a database would: AddAsync gives each new
 * recipe or trace its key, and SaveChangesAsync gives keys to child items that still have the
 * default key. Finds return the very objects held in the lists, so changes callers make to them
 * are kept without a save. The trace repository pages through the recipe repository's OnePage
 * helper.
 */
using MeldeRo.Traces.Core;
using MeldeRo.Traces.Core.Entities;
using StdUnit.Zero.Shared;

namespace TraceDemo;

/// <summary>
/// Keeps the recipes in a list and does what a database would: keys for new recipes and items.
/// </summary>
public class InMemoryBomRecipeRepository : IBomRecipeRepository
{
    readonly List<BomRecipe> _recipes = new();

    /// <summary>
    /// FirstOrDefault gives null for an unknown id. The ! only quiets the nullable warning, so
    /// callers get null.
    /// </summary>
    public Task<BomRecipe> FindAsync(int key) => Task.FromResult(_recipes.FirstOrDefault(r => r.Id == key)!);

    public Task<BomRecipe> FindByCodeAsync(string code) => Task.FromResult(_recipes.FirstOrDefault(r => r.BomCode == code)!);

    /// <summary>
    /// Searches the items of every recipe but skips soft-deleted ones, so a code that was removed
    /// and added again resolves to its live item.
    /// </summary>
    public Task<BomRecipeItem> FindBomItemByCodeWithNoTrackAsync(string bomItemCode) =>
        Task.FromResult(_recipes.SelectMany(r => r.Items).FirstOrDefault(i => i.BomItemCode == bomItemCode && !i.IsDeleted)!);

    public Task AddAsync(BomRecipe entity, bool saveChanges)
    {
        // DefaultIfEmpty makes Max give 0 on an empty list, so the first recipe gets id 1, as
        // JobTests.CreateBomRecipe expects. After that each recipe gets the highest id plus one.
        entity.Id = _recipes.Select(r => r.Id).DefaultIfEmpty().Max() + 1;
        _recipes.Add(entity);
        // With saveChanges false, new items keep Id 0 until SaveChangesAsync runs.
        return saveChanges ? SaveChangesAsync() : Task.CompletedTask;
    }

    public Task SaveChangesAsync()
    {
        var items = _recipes.SelectMany(r => r.Items).ToList();
        // Max is taken again after each assignment, over items of all recipes. For ids 1, 2, 0, 0
        // the two new items get 3 and then 4, so item ids stay unique across recipes.
        foreach (var item in items.Where(i => i.Id == 0))
        {
            item.Id = items.Max(i => i.Id) + 1;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// OnePage takes pages from 1: page 2 with size 10 skips 10 recipes and takes up to 10. Total
    /// is the count of all recipes.
    /// </summary>
    public Task<PagedList<BomRecipe>> PaginateAsync(int page, int size) => Task.FromResult(OnePage(_recipes, page, size));

    /// <summary>Page numbers start at 1.</summary>
    internal static PagedList<T> OnePage<T>(List<T> all, int page, int size) =>
        new(all.Skip((page - 1) * size).Take(size).ToList(), page, size, all.Count);
}

/// <summary>
/// Keeps the traces in a list and does what a database would: keys for new traces and items.
/// </summary>
public class InMemoryTraceInfoRepository : ITraceInfoRepository
{
    readonly List<TraceInfo> _traces = new();

    public Task<TraceInfo> FindAsync(Guid key) => Task.FromResult(_traces.FirstOrDefault(t => t.Id == key)!);

    /// <summary>
    /// The list does not keep PINs unique, so if several traces share a PIN the one added first is
    /// returned.
    /// </summary>
    public Task<TraceInfo> FindWithPINAsync(string PIN) => Task.FromResult(_traces.FirstOrDefault(t => t.PIN == PIN)!);

    public Task AddAsync(TraceInfo entity, bool saveChanges)
    {
        // A new random Guid replaces any Id the caller set.
        entity.Id = Guid.NewGuid();
        _traces.Add(entity);
        return saveChanges ? SaveChangesAsync() : Task.CompletedTask;
    }

    public Task SaveChangesAsync()
    {
        // Every trace is scanned. Only items whose Id is still Guid.Empty get one, so ids given
        // earlier are kept.
        foreach (var trace in _traces)
        {
            foreach (var item in trace.BomItems.Where(i => i.Id == Guid.Empty)) item.Id = Guid.NewGuid();
            foreach (var item in trace.ProcItems.Where(i => i.Id == Guid.Empty)) item.Id = Guid.NewGuid();
        }
        return Task.CompletedTask;
    }

    public Task<PagedList<TraceInfo>> PaginateAsync(QryTraceInfoList qry) =>
        Task.FromResult(InMemoryBomRecipeRepository.OnePage(_traces, qry.Page, qry.Size));

    /// <summary>
    /// A trace counts as expired when its CreatedAt is more than expiry days before now. limit caps
    /// how many ids are returned, taken in list order.
    /// </summary>
    public Task<IList<Guid>> SearchExpiredRecordsAsync(int expiry, int limit) =>
        Task.FromResult<IList<Guid>>(_traces.Where(t => t.CreatedAt < DateTimeOffset.UtcNow.AddDays(-expiry)).Take(limit).Select(t => t.Id).ToList());
}

/*
 * Extension lookups on TraceInfo that find BOM recipe and BOM entries by item code, skipping any
 * marked deleted.
 */
using System.Collections.Generic;
using System.Linq;

namespace MeldeRo.Traces.Core;

internal static class TraceInfoExtensions
{
    /// <summary>
    /// Returns null when the recipe or its item list is null, or when no undeleted item matches.
    /// </summary>
    internal static BomRecipeItem? GetBomRecipeItem(this TraceInfo pi, string bomItemCode)
        => pi.BomRecipe?.Items?.FirstOrDefault(i => i.BomItemCode == bomItemCode && !i.IsDeleted);

    internal static IList<TraceBomItem> GetBomItems(this TraceInfo pi, string bomItemCode)
        => pi.BomItems.Where(i => i.BomItemCode == bomItemCode && !i.IsDeleted).ToList();

    /// <summary>
    /// Also requires the operation to match, and gives a new empty list when nothing does.
    /// </summary>
    internal static IList<TraceBomItem> GetBomItems(this TraceInfo pi, string operation, string bomItemCode)
        => pi.BomItems.Where(i => i.Operation == operation && i.BomItemCode == bomItemCode && !i.IsDeleted).ToList();
}

/*
 * Extends the generic int-keyed repository for BOM recipes with lookups by recipe code or item
 * code, and paged listing.
 */
namespace MeldeRo.Traces.Core {
using System.Threading.Tasks;
using StdUnit.Zero.Core;
public interface IBomRecipeRepository: IRepository<int, BomRecipe>
{
    Task<BomRecipeItem> FindBomItemByCodeWithNoTrackAsync(string bomItemCode);
    Task<BomRecipe> FindByCodeAsync(string code);
    Task<StdUnit.Zero.Shared.PagedList<BomRecipe>> PaginateAsync(int page, int size);
}
}

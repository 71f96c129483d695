/*
 * Adds an item to a BOM recipe only when no undeleted item already uses the same item code,
 * returning the new item or a localized "400" error as an F# result. The last record holds a
 * recipe as a success value.
 */
namespace MeldeRo.Traces.Core;

using System.Linq;
using Microsoft.Extensions.Localization;
using Microsoft.FSharp.Core;
using Itminus.FSharpExtensions;

public record CmdArg_BomRecipe_AddItem(BomRecipe Recipe,
                                       string BomItemCode,
                                       string MaterialCode,
                                       string MaterialName,
                                       string MeasureUnit,
                                       decimal Quota,
                                       string Description,
                                       string GroupName) {
  public FSharpResult<BomRecipeItem, StdUnit.Zero.Core.IDomainErr> Execute(IStringLocalizer localizer) {
    var r = this.Recipe;
    var itemCode = this.BomItemCode;
    // Deleted items with the same code do not block re-adding, and codes differing only in case
    // count as distinct.
    if (r.Items.Any(i => i.BomItemCode == itemCode && i.IsDeleted == false)) {
      return StdUnit.Zero.Core.IDomainFShaprExtensions.ZErr<BomRecipeItem>(
        new StdUnit.Zero.Core.DummyErr("400",
          localizer[RecipeLocalizationDefines.子项重复添加,this.BomItemCode,r.Id])
      );
    }
    else {
      // A null Description is passed on as an empty string.
      return r.AddItem(itemCode, MaterialCode, MaterialName, MeasureUnit, Quota, Description ?? "", GroupName)
              .ToOkResult<BomRecipeItem, StdUnit.Zero.Core.IDomainErr>();
    }
  }
}

public record CmdSucc_BomRecipe(BomRecipe BomRecipe) { }

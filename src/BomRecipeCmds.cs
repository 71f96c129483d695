/*
 * Extension methods that apply BOM recipe commands and return an F# result, with an IDomainErr as
 * the failure case. Adding a main entry builds a new recipe from a code and description. Adding an
 * item fails when the same item code is already live on the recipe. Removing an item is a soft
 * delete that can be repeated.
 */
using Microsoft.Extensions.Localization;
using StdUnit.Zero;
using StdUnit.Zero.Core;

using Itminus.FSharpExtensions;

namespace MeldeRo.Traces.Core
{
    public static class BomRecipeCmds
    {
        public static Microsoft.FSharp.Core.FSharpResult<CmdSucc_BomRecipe, IDomainErr>
        AddBomRecipe(
            this CmdArg_BomRecipe_AddMain arg,
            IStringLocalizer localizer)
        {
            // A null description is stored as an empty string, so the recipe never holds null
            // here.
            var re = BomRecipe.MakeNew(arg.BomCode, arg.Description ?? "");
            return new CmdSucc_BomRecipe(re).ZOk();
        }

        public static Microsoft.FSharp.Core.FSharpResult<BomRecipeItem, IDomainErr>
        AddBomRecipeItem(
            this CmdArg_BomRecipe_AddItem arg,
            IStringLocalizer localizer)
        {
            var bomRecipe = arg.Recipe;
            var itemCode = arg.BomItemCode;
            // Only non-deleted items count, so an item code that was removed earlier can be added
            // again.
            if (bomRecipe.Items.Any(i => i.BomItemCode == itemCode && !i.IsDeleted))
            {
                // The message is built from the item code and the recipe id, and the error uses
                // code "400".
                IDomainErr err = new DummyErr("400", localizer[RecipeLocalizationDefines.子项重复添加, arg.BomItemCode, bomRecipe.Id]);
                return err.ZErr<BomRecipeItem>();
            }
            return bomRecipe.AddItem(itemCode, arg.MaterialCode, arg.MaterialName, arg.MeasureUnit, arg.Quota, arg.Description ?? "", arg.GroupName)
                .ToOkResult<BomRecipeItem, IDomainErr>();
        }

        public static Microsoft.FSharp.Core.FSharpResult<BomRecipeItem, IDomainErr>
        RemoveBomRecipeItem(
            this CmdArg_BomRecipe_RemoveItem arg,
            IStringLocalizer localizer)
        {
            var item = arg.BomRecipeItem;
            // A repeat removal returns the item unchanged, so its first DeletedAt timestamp is
            // kept.
            if (item.IsDeleted) { return item.ZOk(); }
            // The item is flagged rather than taken out of the recipe, so it stays in Items.
            item.IsDeleted = true;
            item.DeletedAt = DateTimeOffset.UtcNow;
            return item.ZOk();
        }
    }
}

/*
 * Coordinates adding a bill-of-materials recipe, adding an item to one and removing an item from
 * one, returning each outcome as an FSharpResult of the recipe or an IDomainErr. Each input-based
 * overload first calls the matching private MapInputToCmdArgAsync, which reads from the repository
 * and turns the input into a command argument or a localized error. The query syntax then passes
 * the command's Ok value into the command-based overload. That overload runs the command's Execute
 * with the localizer and then saves through the same repository.
 */
namespace MeldeRo.Traces.Core;

using Microsoft.Extensions.Localization;

using Microsoft.FSharp.Core;

using StdUnit.Zero.Core;

using Itminus.FSharpExtensions;


public record Input_BomRecipe_RemoveItem(int BomRecipeId, string BomRecipeItemCode);

public class BomRecipeBiz : IBomRecipeBiz
{
    #region dependency members
    private readonly IStringLocalizer<BomRecipeBiz> _localizer;

    private readonly IBomRecipeRepository _bomRepo;

    #endregion

    public BomRecipeBiz(IStringLocalizer<BomRecipeBiz> localizer, IBomRecipeRepository bomRepo)
    {
        _localizer = localizer;
        _bomRepo = bomRepo;
    }


    private async Task<FSharpResult<CmdArg_BomRecipe_AddMain, IDomainErr>>
        MapInputToCmdArgAsync(Input_BomRecipe_AddMain input)
    {
        // A recipe with the same code yields a 400 error before any command is built.
        var existsVal = await _bomRepo.FindByCodeAsync(input.BomCode);
        if (existsVal != null)
        {
            return new DummyErr("400", 
                                _localizer[RecipeLocalizationDefines.BOM编码重复, input.BomCode]).ZErr<CmdArg_BomRecipe_AddMain>();
        }

        return new CmdArg_BomRecipe_AddMain(input.BomCode, input.Description).ZOk<CmdArg_BomRecipe_AddMain>();
    }
    public Task<FSharpResult<BomRecipe, IDomainErr>>
        AddBomRecipeAsync(CmdArg_BomRecipe_AddMain arg)
    {
        // New recipes are added with saveChanges: true, and the recipe from the command result is
        // returned as the Ok value.
        return from r in arg.Execute(_localizer).ToTask()
               from success in _bomRepo.AddAsync(r.BomRecipe, saveChanges: true).WithOkResult(r.BomRecipe)
               select success;
    }
    public Task<FSharpResult<BomRecipe, IDomainErr>>
        AddBomRecipeAsync(Input_BomRecipe_AddMain input)
    {
        return from cmd in MapInputToCmdArgAsync(input)
               from cmdsucc in AddBomRecipeAsync(cmd)
               select cmdsucc;
    }

    private async Task<FSharpResult<CmdArg_BomRecipe_AddItem, IDomainErr>>
        MapInputToCmdArgAsync(Input_BomRecipe_AddItem input)
    {
        // A missing recipe id yields a 404 with the id in the localized message.
        var bomMain = await _bomRepo.FindAsync(input.BomRecipeId);
        if (bomMain == null)
        {
            var err = _localizer[RecipeLocalizationDefines.指定ID的BOM不存在, input.BomRecipeId];
            return new DummyErr("404", err).ZErr<CmdArg_BomRecipe_AddItem>();
        }
        // Null material code, name and unit become empty strings, while Description and GroupName
        // pass through unchanged.
        return new CmdArg_BomRecipe_AddItem(bomMain, input.BomRecipeItemCode, input.MaterialCode ?? string.Empty, input.MaterialName ?? string.Empty, input.MeasureUnit ?? string.Empty, input.Quota, input.Description, input.GroupName).ZOk<CmdArg_BomRecipe_AddItem>();
    }
    public Task<FSharpResult<BomRecipe, IDomainErr>>
        AddBomRecipeItemAsync(CmdArg_BomRecipe_AddItem arg)
    {
        // No Add call is made here; arg.Recipe was loaded through _bomRepo in the mapping step, so
        // only SaveChangesAsync follows the command.
        return from r in arg.Execute(localizer: _localizer).ToTask()
               from success in (_bomRepo.SaveChangesAsync()).WithOkResult(arg.Recipe)
               select success;
    }

    public Task<FSharpResult<BomRecipe, IDomainErr>>
        AddBomRecipeItemAsync(Input_BomRecipe_AddItem input)
    {
        return from cmd in MapInputToCmdArgAsync(input)
               from cmdsucc in AddBomRecipeItemAsync(cmd)
               select cmdsucc;
    }

    public Task<FSharpResult<BomRecipe, IDomainErr>>
        RemoveBomRecipeItemAsync(CmdArg_BomRecipe_RemoveItem arg)
    {
        // Like the add-item path, only SaveChangesAsync follows the command, and arg.Recipe is the
        // Ok value.
        return from r in arg.Execute(localizer: _localizer).ToTask()
               from success in _bomRepo.SaveChangesAsync().WithOkResult(arg.Recipe)
               select success;
    }

    private async Task<FSharpResult<CmdArg_BomRecipe_RemoveItem, IDomainErr>>
        MapInputToCmdArgAsync(Input_BomRecipe_RemoveItem input)
    {
        var bomMain = await _bomRepo.FindAsync(input.BomRecipeId);
        if (bomMain == null)
        {
            var err = _localizer[RecipeLocalizationDefines.指定ID的BOM不存在, input.BomRecipeId];
            return new DummyErr("404", err).ZErr<CmdArg_BomRecipe_RemoveItem>();
        }

        // Items are matched on BomItemCode, and if several share a code, only the first one found
        // is removed.
        var bomItem = bomMain.Items.FirstOrDefault(i => i.BomItemCode == input.BomRecipeItemCode);
        if (bomItem == null)
        {
            // The message argument names both keys, for example "BomId=5,ItemCode=A1".
            var err = _localizer[RecipeLocalizationDefines.指定的BOM子项不存在, $"BomId={input.BomRecipeId},ItemCode={input.BomRecipeItemCode}"];
            return new DummyErr("404", err).ZErr<CmdArg_BomRecipe_RemoveItem>();
        }
        return new CmdArg_BomRecipe_RemoveItem(bomMain, bomItem).ZOk<CmdArg_BomRecipe_RemoveItem>();
    }

    public Task<FSharpResult<BomRecipe, IDomainErr>>
        RemoveBomRecipeItemAsync(Input_BomRecipe_RemoveItem input)
    {
        return from cmd in MapInputToCmdArgAsync(input)
               from cmdsucc in RemoveBomRecipeItemAsync(cmd)
               select cmdsucc;
    }

}

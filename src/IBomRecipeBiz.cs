/*
 * Declares the business operations on BOM recipes: creating a recipe, then adding or removing its
 * items. Each operation comes as a pair of overloads, one taking a command argument and one taking
 * an input form. Each returns, asynchronously, an F# Result holding the resulting recipe or a
 * domain error.
 */
namespace MeldeRo.Traces.Core {
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using StdUnit.Zero.Core;

using ArgForm = CmdArg_BomRecipe_AddMain;
using DataForm = Input_BomRecipe_AddMain;
using ArgItem = CmdArg_BomRecipe_AddItem;
using DataItem = Input_BomRecipe_AddItem;
using ArgDel = CmdArg_BomRecipe_RemoveItem;
using DataDel = Input_BomRecipe_RemoveItem;

public interface IBomRecipeBiz
{
    Task<FSharpResult<BomRecipe, IDomainErr>> AddBomRecipeAsync(ArgForm arg);
    Task<FSharpResult<BomRecipe, IDomainErr>> AddBomRecipeAsync(DataForm input);
    Task<FSharpResult<BomRecipe, IDomainErr>> AddBomRecipeItemAsync(ArgItem arg);
    Task<FSharpResult<BomRecipe, IDomainErr>> AddBomRecipeItemAsync(DataItem input);
    Task<FSharpResult<BomRecipe, IDomainErr>> RemoveBomRecipeItemAsync(ArgDel arg);
    Task<FSharpResult<BomRecipe, IDomainErr>> RemoveBomRecipeItemAsync(DataDel input);
}
}

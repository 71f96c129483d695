/*
 * Builds a new TraceInfo from a product line code, product code and BOM recipe, then wraps it as
 * an Ok F# result.
 */
using MeldeRo.Traces.Core;
using Itminus.FSharpExtensions;
using Microsoft.FSharp.Core;
using StdUnit.Zero.Core;
namespace MeldeRo.Traces.Core;

public record CmdArg_TraceInfo_AddMain(string ProductLineCode, string ProductCode, BomRecipe BomRecipe) {
    public FSharpResult<TraceInfo, IDomainErr> Execute() {
        // PIN starts empty, and CreatedAt takes the UTC time at which Execute runs, so each call
        // stamps its own time.
        return new TraceInfo {
            ProductLine = this.ProductLineCode,
            BomRecipeId = this.BomRecipe.Id,
            BomRecipe = this.BomRecipe,
            ProductCode = this.ProductCode,
            PIN = "",
            CreatedAt = DateTimeOffset.UtcNow,
        }.ToOkResult<TraceInfo, IDomainErr>();
    }

}

/*
 * Builds the services the way the example program does, with the option as the only difference,
 * and keeps the outbox and the two business services for the tests. Ok and Err unwrap a result and
 * fail the test when it is the wrong kind. NewRecipe makes BOM-A with SCREW (quota 2) and PCB
 * (quota 1). NewTrace adds a trace bound to PIN-1 and clears the outbox, so each test's
 * SingleEvent sees only the events the test itself caused.
 */
using MeldeRo.Traces.Core;
using MeldeRo.Traces.Core.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;
using StdUnit.Outbox.Core;
using StdUnit.Zero.Core;
using TraceDemo;

namespace TraceCore.Tests;

/// <summary>
/// The services built as the example program builds them, with a recipe BOM-A (SCREW quota 2,
/// PCB quota 1) and helpers for the inputs the tests repeat.
/// </summary>
public class TraceCore
{
    /// <summary>
    /// The outbox is built before the constructor body and registered as an instance, so tests read
    /// the same event list the services post to.
    /// </summary>
    protected readonly InMemoryOutboxBiz Outbox = new();
    protected readonly IBomRecipeBiz BomBiz;
    protected readonly ITraceInfoBiz TraceBiz;

    public TraceCore() : this(false) { }

    protected TraceCore(bool disableBomItemValidation)
    {
        var provider = new ServiceCollection()
            .AddLogging()
            .AddLocalization()
            .AddSingleton<IOutboxBiz>(Outbox)
            .AddSingleton<IBomRecipeRepository, InMemoryBomRecipeRepository>()
            .AddSingleton<ITraceInfoRepository, InMemoryTraceInfoRepository>()
            .AddTraceCore(b => b.Options.Configure(o => o.DisableBomItemValidation = disableBomItemValidation))
            .BuildServiceProvider();
        BomBiz = provider.GetRequiredService<IBomRecipeBiz>();
        TraceBiz = provider.GetRequiredService<ITraceInfoBiz>();
    }

    protected static T Ok<T>(FSharpResult<T, IDomainErr> result)
    {
        // On failure the assertion shows the error message.
        Assert.True(result.IsOk, result.IsError ? result.ErrorValue.Message : "");
        return result.ResultValue;
    }

    protected static IDomainErr Err<T>(FSharpResult<T, IDomainErr> result, string code)
    {
        Assert.True(result.IsError);
        Assert.Equal(code, result.ErrorValue.Code);
        return result.ErrorValue;
    }

    /// <summary>
    /// For code "SCREW" this gives material "M-SCREW" and name "SCREW name".
    /// </summary>
    protected static Input_BomRecipe_AddItem RecipeItem(int recipeId, string code, decimal quota) =>
        new(recipeId, code, "M-" + code, code + " name", "pcs", quota, "", "group");

    protected async Task<BomRecipe> NewRecipe()
    {
        var recipe = Ok(await BomBiz.AddBomRecipeAsync(new Input_BomRecipe_AddMain("BOM-A", "board")));
        Ok(await BomBiz.AddBomRecipeItemAsync(RecipeItem(recipe.Id, "SCREW", 2)));
        // Returns the recipe, since adding an item returns the recipe itself.
        return Ok(await BomBiz.AddBomRecipeItemAsync(RecipeItem(recipe.Id, "PCB", 1)));
    }

    /// <summary>A trace for BOM-A with PIN-1 bound; the outbox is emptied afterwards.</summary>
    protected async Task<TraceInfo> NewTrace()
    {
        await NewRecipe();
        var trace = Ok(await TraceBiz.AddTraceInfoMainAsync(new Input_TraceInfo_AddMain("LINE-1", "PROD-1", "BOM-A")));
        Ok(await TraceBiz.BindPinAsync(new Input_TraceInfo_BindPIN(trace.Id, "PIN-1")));
        Outbox.Events.Clear();
        return trace;
    }

    protected static Input_TraceInfo_AddBomItem_UsingPIN Consume(string code, decimal consumption, string pin = "PIN-1") =>
        new(pin, "OP10", "ST1", "ACT1", "assemble", "screwing", code, "batch", "SKU-1", consumption, "UP1");

    protected static Input_TraceInfo_AddProcItem Measure(string key, JToken value, bool deleteExisting = false) =>
        new("PIN-1", "OP10", "ST1", "ACT1", "measure", "gauge", key, value, "UP2", deleteExisting);

    /// <summary>The only event posted since the outbox was emptied: its type and payload.</summary>
    protected JObject SingleEvent(string eventType)
    {
        // Fails when the outbox holds no events or more than one.
        var evt = Assert.Single(Outbox.Events);
        Assert.Equal(eventType, evt.EventType);
        return JObject.Parse(evt.Payload);
    }
}

/*
 * Covers each job with one test. Each test runs on a fresh TraceCore instance, as xUnit builds one
 * per test, so the repositories and outbox start empty. Every test calls the business service and
 * then checks two things. One is the entity, which is the same object the repository holds, so its
 * changes show without reloading. The other is the single event posted since the outbox was last
 * cleared, whose JSON payload SingleEvent parses.
 */
using MeldeRo.Traces.Core;
using Newtonsoft.Json.Linq;

namespace TraceCore.Tests;

/// <summary>One test a job, through AddTraceCore's registrations.</summary>
public class JobTests : TraceCore
{
    [Fact]
    public async Task CreateBomRecipe()
    {
        // A null description is stored as "" and a new recipe starts as Draft.
        var recipe = Ok(await BomBiz.AddBomRecipeAsync(new Input_BomRecipe_AddMain("BOM-A", null)));

        // Id 1 because this test's repository starts empty and the first key is 0 + 1.
        Assert.Equal(1, recipe.Id);
        Assert.Equal(("BOM-A", "", BomRecipeStatus.Draft), (recipe.BomCode, recipe.Description, recipe.Status));
        Assert.Empty(recipe.Items);
    }

    [Fact]
    public async Task AddRecipeItem()
    {
        var recipe = Ok(await BomBiz.AddBomRecipeAsync(new Input_BomRecipe_AddMain("BOM-A", "board")));

        var result = Ok(await BomBiz.AddBomRecipeItemAsync(RecipeItem(recipe.Id, "SCREW", 2)));

        // AddBomRecipeItemAsync returns the recipe itself, not the new item.
        Assert.Same(recipe, result);
        var item = Assert.Single(recipe.Items);
        // The material code, name and group come from the RecipeItem helper ("M-SCREW", "SCREW
        // name", "group"), and BomId points back to the recipe.
        Assert.Equal(("SCREW", "M-SCREW", "SCREW name", "pcs", 2m, "group", recipe.Id, false),
            (item.BomItemCode, item.MaterialCode, item.MaterialName, item.MeasureUnit, item.Quota, item.GroupName, item.BomId, item.IsDeleted));
    }

    [Fact]
    public async Task RemoveRecipeItem()
    {
        var recipe = await NewRecipe();

        Ok(await BomBiz.RemoveBomRecipeItemAsync(new Input_BomRecipe_RemoveItem(recipe.Id, "PCB")));

        // Removal is soft: the PCB item stays in Items and gets a deletion time, while SCREW is
        // untouched.
        var pcb = recipe.Items.Single(i => i.BomItemCode == "PCB");
        Assert.True(pcb.IsDeleted);
        Assert.NotEqual(DateTimeOffset.MinValue, pcb.DeletedAt);
        Assert.False(recipe.Items.Single(i => i.BomItemCode == "SCREW").IsDeleted);
    }

    /// <summary>
    /// Consuming 2 SCREW reaches quota 2. Raising the quota to 3 on the recipe item then lets a
    /// further 1 through (total 3), so the check reads the quota from the recipe when consuming.
    /// Edit with a null description stores "".
    /// </summary>
    [Fact]
    public async Task EditRecipeItem()
    {
        var trace = await NewTrace();
        Ok(await TraceBiz.AddBomItemAsync(Consume("SCREW", 2)));
        // trace.BomRecipe is the recipe object itself, so the edit below changes what later checks
        // see.
        var screw = trace.BomRecipe!.Items.Single(i => i.BomItemCode == "SCREW");

        Assert.True(screw.Edit(3, null).IsOk);

        Ok(await TraceBiz.AddBomItemAsync(Consume("SCREW", 1)));
        Assert.Equal((3m, ""), (screw.Quota, screw.Description));
    }

    [Fact]
    public async Task CreateTrace()
    {
        var recipe = await NewRecipe();

        var trace = Ok(await TraceBiz.AddTraceInfoMainAsync(new Input_TraceInfo_AddMain("LINE-1", "PROD-1", "BOM-A")));

        Assert.NotEqual(Guid.Empty, trace.Id);
        Assert.Equal(("LINE-1", "PROD-1", "", recipe.Id), (trace.ProductLine, trace.ProductCode, trace.PIN, trace.BomRecipeId));
        Assert.Same(recipe, trace.BomRecipe);
        // Creating a trace posts one event whose payload carries the trace's Id and ProductCode.
        var evt = SingleEvent("TraceInfoCreated");
        Assert.Equal(trace.Id, (Guid)evt["Id"]!);
        Assert.Equal("PROD-1", (string?)evt["ProductCode"]);
    }

    [Fact]
    public async Task BindPin()
    {
        await NewRecipe();
        var trace = Ok(await TraceBiz.AddTraceInfoMainAsync(new Input_TraceInfo_AddMain("LINE-1", "PROD-1", "BOM-A")));
        // The creation event is cleared so SingleEvent sees only the bind event.
        Outbox.Events.Clear();

        Ok(await TraceBiz.BindPinAsync(new Input_TraceInfo_BindPIN(trace.Id, "PIN-9")));

        Assert.Equal("PIN-9", trace.PIN);
        var evt = SingleEvent("TraceInfoPinBound");
        Assert.Equal((trace.Id, "PIN-9"), ((Guid)evt["TraceInfoId"]!, (string?)evt["PIN"]));
    }

    [Fact]
    public async Task ForceOkNg()
    {
        var trace = await NewTrace();

        Ok(await TraceBiz.ForceOkNgAsync(new Input_TraceInfo_ForceOkNg(trace.Id, true, "scratch")));
        Assert.Equal((true, "scratch"), (trace.IsNg, trace.NgReason));
        Assert.True((bool)SingleEvent("TraceInfoIsNgStateChanged")["IsNg"]!);
        // Cleared so the second call's event can be checked on its own.
        Outbox.Events.Clear();

        Ok(await TraceBiz.ForceOkNgAsync(new Input_TraceInfo_ForceOkNg(trace.Id, false, "")));
        Assert.False(trace.IsNg);
        Assert.False((bool)SingleEvent("TraceInfoIsNgStateChanged")["IsNg"]!);
    }

    [Fact]
    public async Task ForceDestroyed()
    {
        var trace = await NewTrace();

        Ok(await TraceBiz.ForceDestroyedAsync(new Input_TraceInfo_ForceDestroyed(trace.Id, true)));

        Assert.True(trace.IsDestroyed);
        var evt = SingleEvent("TraceInfoIsDestroyedStatusChanged");
        // The payload carries PIN-1, the PIN that NewTrace binds.
        Assert.Equal((trace.Id, "PIN-1", true), ((Guid)evt["TraceInfoId"]!, (string?)evt["PIN"], (bool)evt["IsDestroyed"]!));
    }

    [Fact]
    public async Task AddBomConsumption()
    {
        var trace = await NewTrace();

        Ok(await TraceBiz.AddBomItemAsync(Consume("SCREW", 1)));

        var item = Assert.Single(trace.BomItems);
        Assert.NotEqual(Guid.Empty, item.Id);
        // Quota 2 is copied from the recipe's SCREW item, and BomId is the recipe id.
        Assert.Equal(("OP10", "ST1", "SCREW", "SKU-1", 1m, 2m, trace.BomRecipeId), (item.Operation, item.Station, item.BomItemCode, item.SKU, item.Consumption, item.Quota, item.BomId));
        var evt = SingleEvent("TraceInfoBomItemAdded");
        // The payload names the entry TraceBomItemId and the station StationCode.
        Assert.Equal((item.Id, "SCREW", "ST1", 1m), ((Guid)evt["TraceBomItemId"]!, (string?)evt["BomItemCode"], (string?)evt["StationCode"], (decimal)evt["Consumption"]!));
    }

    [Fact]
    public async Task UpdateBomEntry()
    {
        var trace = await NewTrace();
        Ok(await TraceBiz.AddBomItemAsync(Consume("SCREW", 1)));
        Outbox.Events.Clear();

        // Consumption 2 here equals the quota of 2, so the update is accepted.
        Ok(await TraceBiz.UpdateBomItemAsync(new Input_TraceInfo_UpdateBomItem_UsingPIN("PIN-1", "OP10", "ST1", "ACT1", "SCREW", "SKU-2", 2, "lot changed")));

        var item = Assert.Single(trace.BomItems);
        Assert.Equal(("SKU-2", 2m, "lot changed"), (item.SKU, item.Consumption, item.Description));
        var evt = SingleEvent("TraceInfoBomItemUpdated");
        // In this payload the operation is named OperationCode.
        Assert.Equal((item.Id, "OP10", "SKU-2", 2m), ((Guid)evt["TraceBomItemId"]!, (string?)evt["OperationCode"], (string?)evt["SKU"], (decimal)evt["Consumption"]!));
    }

    [Fact]
    public async Task RemoveBomEntry()
    {
        var trace = await NewTrace();
        Ok(await TraceBiz.AddBomItemAsync(Consume("SCREW", 1)));
        var item = trace.BomItems.Single();
        Outbox.Events.Clear();

        Ok(await TraceBiz.RemoveBomItemAsync(new Input_TraceInfo_RemoveBomItem(trace.Id, item.Id)));

        Assert.True(item.IsDeleted);
        Assert.NotNull(item.DeletedAt);
        var evt = SingleEvent("TraceInfoBomItemRemoved");
        Assert.Equal((item.Id, "SCREW"), ((Guid)evt["TraceBomItemId"]!, (string?)evt["BomItemCode"]));
    }

    [Fact]
    public async Task AddProcItem()
    {
        var trace = await NewTrace();

        Ok(await TraceBiz.AddProcItemAsync(Measure("torque", JToken.Parse("{\"value\":1.2}"))));

        var item = Assert.Single(trace.ProcItems);
        Assert.NotEqual(Guid.Empty, item.Id);
        // The JSON object is stored as given, so its value field reads back as 1.2.
        Assert.Equal(("OP10", "ST1", "torque", 1.2m), (item.Operation, item.Station, item.Key, (decimal)item.Value["value"]!));
        var evt = SingleEvent("TraceInfoProcItemAdded");
        Assert.Equal((item.Id, "torque", 1.2m), ((Guid)evt["TraceProcItemId"]!, (string?)evt["Key"], (decimal)evt["Value"]!["value"]!));
    }

    [Fact]
    public async Task UpdateProcItem()
    {
        var trace = await NewTrace();
        // The int 25 becomes a JToken by implicit conversion.
        Ok(await TraceBiz.AddProcItemAsync(Measure("temperature", 25)));
        var item = trace.ProcItems.Single();
        Outbox.Events.Clear();

        Ok(await TraceBiz.UpdateProcItemAsync(new Input_TraceInfo_UpdateProcItem(trace.Id, item.Id, 26)));

        // The new value replaces the old one on the same item object.
        Assert.Equal(26, (int)item.Value);
        var evt = SingleEvent("TraceInfoProcItemUpdated");
        Assert.Equal((item.Id, "temperature", 26), ((Guid)evt["TraceProcItemId"]!, (string?)evt["Key"], (int)evt["Value"]!));
    }

    [Fact]
    public async Task RemoveProcItem()
    {
        var trace = await NewTrace();
        Ok(await TraceBiz.AddProcItemAsync(Measure("temperature", 25)));
        var item = trace.ProcItems.Single();
        Outbox.Events.Clear();

        Ok(await TraceBiz.RemoveProcItemAsync(new Input_TraceInfo_RemoveProcItem(trace.Id, item.Id)));

        Assert.True(item.IsDeleted);
        Assert.NotNull(item.DeletedAt);
        var evt = SingleEvent("TraceInfoProcItemRemoved");
        Assert.Equal((item.Id, "temperature"), ((Guid)evt["TraceProcItemId"]!, (string?)evt["Key"]));
    }
}

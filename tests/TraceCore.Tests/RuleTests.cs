/*
 * Checks the rules behind the jobs: duplicate codes, unknown ids or codes, quota limits, rebinding
 * a PIN, and items already removed. Err asserts the error code, "400" for a refused rule and "404"
 * for something not found. Several tests also check that a failure leaves the entities and the
 * outbox unchanged. WithoutBomItemValidation builds the services with the validation option on and
 * shows an entry accepted with no recipe check.
 */
using MeldeRo.Traces.Core;

namespace TraceCore.Tests;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests : TraceCore
{
    [Fact]
    public async Task Recipe_DuplicateCodesAreRefused_ButARemovedItemCodeMayReturn()
    {
        var recipe = await NewRecipe();

        // NewRecipe already made BOM-A and a live PCB, so both adds are refused. Once PCB is
        // removed, the same code is accepted again.
        Err(await BomBiz.AddBomRecipeAsync(new Input_BomRecipe_AddMain("BOM-A", "again")), "400");
        Err(await BomBiz.AddBomRecipeItemAsync(RecipeItem(recipe.Id, "PCB", 5)), "400");
        Ok(await BomBiz.RemoveBomRecipeItemAsync(new Input_BomRecipe_RemoveItem(recipe.Id, "PCB")));
        Ok(await BomBiz.AddBomRecipeItemAsync(RecipeItem(recipe.Id, "PCB", 5)));

        // Only the re-added PCB is live, and it carries the new quota of 5.
        Assert.Equal(5m, recipe.Items.Single(i => i.BomItemCode == "PCB" && !i.IsDeleted).Quota);
    }

    [Fact]
    public async Task Recipe_UnknownIdOrItemCode_GivesNotFound()
    {
        var recipe = await NewRecipe();

        // Only recipe 1 exists in this test, so id 99 is not found.
        Err(await BomBiz.AddBomRecipeItemAsync(RecipeItem(99, "SCREW", 1)), "404");
        Err(await BomBiz.RemoveBomRecipeItemAsync(new Input_BomRecipe_RemoveItem(99, "SCREW")), "404");
        Err(await BomBiz.RemoveBomRecipeItemAsync(new Input_BomRecipe_RemoveItem(recipe.Id, "NUT")), "404");
    }

    [Fact]
    public async Task Quota_ReachingIsAllowed_PassingIsRefusedAndChangesNothing()
    {
        var trace = await NewTrace();
        Ok(await TraceBiz.AddBomItemAsync(Consume("SCREW", 1)));
        // One entry is added by PIN and one by trace id, and both count toward the quota, making 2
        // of 2.
        Ok(await TraceBiz.AddBomItemAsync(new Input_TraceInfo_AddBomItem(trace.Id, "OP20", "ST2", "ACT2", "assemble", "screwing", "SCREW", "batch", "SKU-1", 1, "UP1")));
        Outbox.Events.Clear();

        // 2 + 0.5 passes the quota of 2. The message gives quota, already consumed and requested,
        // in the format string's order.
        var err = Err(await TraceBiz.AddBomItemAsync(Consume("SCREW", 0.5m)), "400");

        Assert.Contains("配额=2；已装配=2；本次=0.5", err.Message);
        // Still 2 entries and no event: the refused call changed nothing.
        Assert.Equal(2, trace.BomItems.Count);
        Assert.Empty(Outbox.Events);
    }

    [Fact]
    public async Task Quota_ZeroConsumptionTakesTheRecipeQuota()
    {
        var trace = await NewTrace();

        // A consumption of 0 records the SCREW quota of 2.
        Ok(await TraceBiz.AddBomItemAsync(Consume("SCREW", 0)));

        Assert.Equal(2m, trace.BomItems.Single().Consumption);
    }

    [Fact]
    public async Task Quota_ItemCodeMissingFromTheRecipe_GivesNotFound()
    {
        var trace = await NewTrace();

        // NUT is not in the recipe, so nothing is added.
        Err(await TraceBiz.AddBomItemAsync(Consume("NUT", 1)), "404");

        Assert.Empty(trace.BomItems);
    }

    [Fact]
    public async Task Traces_UnknownBomCodePinOrId_GiveNotFound()
    {
        await NewTrace();

        // An unknown BOM code, PIN and trace id each give 404, and none of them posts an event.
        Err(await TraceBiz.AddTraceInfoMainAsync(new Input_TraceInfo_AddMain("LINE-1", "PROD-1", "BOM-X")), "404");
        Err(await TraceBiz.AddBomItemAsync(Consume("SCREW", 1, pin: "PIN-X")), "404");
        Err(await TraceBiz.ForceOkNgAsync(new Input_TraceInfo_ForceOkNg(Guid.NewGuid(), true, "x")), "404");
        Assert.Empty(Outbox.Events);
    }

    [Fact]
    public async Task Traces_SecondBindNeedsForce()
    {
        var trace = await NewTrace();

        // A PIN is already bound, so the plain bind is refused, the message names the current PIN
        // and the trace keeps it.
        var err = Err(await TraceBiz.BindPinAsync(new Input_TraceInfo_BindPIN(trace.Id, "PIN-2")), "400");
        Assert.Contains("PIN-1", err.Message);
        Assert.Equal("PIN-1", trace.PIN);
        Assert.Empty(Outbox.Events);

        Ok(await TraceBiz.BindPinAsync(new Input_TraceInfo_ForceUpdatePIN(trace.Id, "PIN-2")));
        Assert.Equal("PIN-2", trace.PIN);
        Assert.Equal("PIN-2", (string?)SingleEvent("TraceInfoPinBound")["PIN"]);
    }

    [Fact]
    public async Task Items_RemovedBomEntryCannotBeUpdated_AndRemovingTwiceKeepsTheFirstTime()
    {
        var trace = await NewTrace();
        Ok(await TraceBiz.AddBomItemAsync(Consume("SCREW", 1)));
        var item = trace.BomItems.Single();
        Ok(await TraceBiz.RemoveBomItemAsync(new Input_TraceInfo_RemoveBomItem(trace.Id, item.Id)));
        // Kept so the second removal can be shown not to set a new deletion time.
        var deletedAt = item.DeletedAt;

        Ok(await TraceBiz.RemoveBomItemAsync(new Input_TraceInfo_RemoveBomItem(trace.Id, item.Id)));
        Assert.Equal(deletedAt, item.DeletedAt);

        // The removed entry is no longer found by operation and code, and an entry held directly is refused.
        Err(await TraceBiz.UpdateBomItemAsync(new Input_TraceInfo_UpdateBomItem_UsingPIN("PIN-1", "OP10", "ST1", "ACT1", "SCREW", "SKU-2", 1, "")), "404");
        // Passing the removed entry directly skips the lookup and gets 400 instead, and its SKU
        // stays SKU-1.
        Err(await TraceBiz.UpdateBomItemAsync(new CmdArg_TraceInfo_UpdateBomItem(trace, item, "SKU-2", 1, "")), "400");
        Assert.Equal("SKU-1", item.SKU);
    }

    [Fact]
    public async Task Items_DuplicateProcKeyIsRefused_UnlessDeleteExisting()
    {
        var trace = await NewTrace();
        Ok(await TraceBiz.AddProcItemAsync(Measure("torque", 1)));

        // The same station, activity and key already exist, so the second item is refused.
        Err(await TraceBiz.AddProcItemAsync(Measure("torque", 2)), "400");
        Assert.Single(trace.ProcItems);

        Ok(await TraceBiz.AddProcItemAsync(Measure("torque", 3, deleteExisting: true)));
        // With DeleteExisting the first item stays at index 0, marked deleted, and the new item is
        // the only live one.
        Assert.True(trace.ProcItems[0].IsDeleted);
        Assert.Equal(3, (int)trace.ProcItems.Single(i => !i.IsDeleted).Value);
    }
}

public class WithoutBomItemValidation : TraceCore
{
    /// <summary>
    /// Builds the services with DisableBomItemValidation set to true.
    /// </summary>
    public WithoutBomItemValidation() : base(disableBomItemValidation: true) { }

    [Fact]
    public async Task EntryIsAddedWithoutAnyCheck_WithQuotaMinusOne()
    {
        var trace = await NewTrace();

        Ok(await TraceBiz.AddBomItemAsync(Consume("NUT", 5)));

        var item = trace.BomItems.Single();
        // NUT is not in the recipe yet is accepted. It is stored with quota -1 and no BomId.
        Assert.Equal(("NUT", 5m, -1m, (int?)null), (item.BomItemCode, item.Consumption, item.Quota, item.BomId));
        Assert.Equal("NUT", (string?)SingleEvent("TraceInfoBomItemAdded")["BomItemCode"]);
    }
}

// The caller's part: registers the library with AddTraceCore, hands in the repositories, the outbox
// and a localizer, and runs every job once.
using MeldeRo.Traces.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StdUnit.Outbox.Core;
using StdUnit.Zero.Core;
using TraceDemo;
using static System.Console;

// The outbox is kept in a variable so its events can be printed at the end. It is the same
// instance registered below.
var outbox = new InMemoryOutboxBiz();
// The repositories are singletons, so their lists hold every step's data. DisableBomItemValidation
// = false keeps the recipe and quota checks that the WithoutBomItemValidation test turns off.
using var provider = new ServiceCollection()
    .AddLogging()
    .AddLocalization()
    .AddSingleton<IOutboxBiz>(outbox)
    .AddSingleton<IBomRecipeRepository, InMemoryBomRecipeRepository>()
    .AddSingleton<ITraceInfoRepository, InMemoryTraceInfoRepository>()
    .AddTraceCore(b => b.Options.Configure(o => o.DisableBomItemValidation = false))
    .BuildServiceProvider();
using var scope = provider.CreateScope();
var bomBiz = scope.ServiceProvider.GetRequiredService<IBomRecipeBiz>();
var traceBiz = scope.ServiceProvider.GetRequiredService<ITraceInfoBiz>();

// Later steps depend on this one: if it fails, Step returns null and recipe!.Id throws.
var recipe = await Step("create BOM recipe BOM-A", bomBiz.AddBomRecipeAsync(new Input_BomRecipe_AddMain("BOM-A", "demo board")));
await Step("add recipe item SCREW (quota 2)", bomBiz.AddBomRecipeItemAsync(new Input_BomRecipe_AddItem(recipe!.Id, "SCREW", "M-001", "M3 screw", "pcs", 2, "", "mech")));
await Step("add recipe item PCB (quota 1)", bomBiz.AddBomRecipeItemAsync(new Input_BomRecipe_AddItem(recipe.Id, "PCB", "M-002", "main board", "pcs", 1, "", "elec")));
// Removal only marks PCB deleted, and a removed code may be added again. The line printed below
// therefore shows two PCB items, one with deleted=True.
await Step("remove recipe item PCB", bomBiz.RemoveBomRecipeItemAsync(new Input_BomRecipe_RemoveItem(recipe.Id, "PCB")));
await Step("add recipe item PCB again", bomBiz.AddBomRecipeItemAsync(new Input_BomRecipe_AddItem(recipe.Id, "PCB", "M-002", "main board", "pcs", 1, "", "elec")));
// The recipe returned by the first step is the object that the items are added to, so its Items
// already holds the results of the later steps.
WriteLine($"       recipe {recipe.BomCode}: " + string.Join(", ", recipe.Items.Select(i => $"{i.BomItemCode} quota={i.Quota} deleted={i.IsDeleted}")));

// The trace is created with an empty PIN, which the next step binds.
var trace = await Step("create trace for BOM-A", traceBiz.AddTraceInfoMainAsync(new Input_TraceInfo_AddMain("LINE-1", "PROD-1", "BOM-A")));
await Step("bind PIN-0001", traceBiz.BindPinAsync(new Input_TraceInfo_BindPIN(trace!.Id, "PIN-0001")));
await Step("consume SCREW x1 by PIN", traceBiz.AddBomItemAsync(new Input_TraceInfo_AddBomItem_UsingPIN("PIN-0001", "OP10", "ST1", "ACT1", "assemble", "screwing", "SCREW", "batch", "SKU-S1", 1, "UP1")));
// A consumption of 0 takes the recipe quota, so this PCB entry records 1.
await Step("consume PCB by PIN (0 takes the quota)", traceBiz.AddBomItemAsync(new Input_TraceInfo_AddBomItem_UsingPIN("PIN-0001", "OP10", "ST1", "ACT2", "assemble", "mount board", "PCB", "serial", "SKU-P1", 0, "UP2")));
// This step finds the trace by id rather than PIN. SCREW now totals 2, which reaches its quota of
// 2 and is allowed.
await Step("consume SCREW x1 by trace id", traceBiz.AddBomItemAsync(new Input_TraceInfo_AddBomItem(trace.Id, "OP20", "ST2", "ACT3", "assemble", "screwing", "SCREW", "batch", "SKU-S1", 1, "UP3")));
// The count is taken first so the refused step can be shown to add nothing. 1 more SCREW makes 3
// against a quota of 2, so both numbers print 3.
var bomCount = trace.BomItems.Count;
await Step("consume SCREW x1 more (over the quota of 2)", traceBiz.AddBomItemAsync(new Input_TraceInfo_AddBomItem_UsingPIN("PIN-0001", "OP20", "ST2", "ACT3", "assemble", "screwing", "SCREW", "batch", "SKU-S1", 1, "UP4")));
WriteLine($"       BOM entries before {bomCount}, after {trace.BomItems.Count}");
// The entry is located by PIN, operation, station, activity and item code. Its SKU, consumption
// and description are then replaced.
await Step("update SCREW of OP10 by PIN to SKU-S2", traceBiz.UpdateBomItemAsync(new Input_TraceInfo_UpdateBomItem_UsingPIN("PIN-0001", "OP10", "ST1", "ACT1", "SCREW", "SKU-S2", 1, "lot changed")));
// Removal works by entry id, so the PCB entry's Id, given at save, is looked up first. The entry
// stays in BomItems marked deleted.
await Step("remove the PCB entry", traceBiz.RemoveBomItemAsync(new Input_TraceInfo_RemoveBomItem(trace.Id, trace.BomItems.Single(i => i.BomItemCode == "PCB").Id)));

// Value takes any JSON token: an object here, a plain number in the next step.
await Step("add process item torque", traceBiz.AddProcItemAsync(new Input_TraceInfo_AddProcItem("PIN-0001", "OP10", "ST1", "ACT1", "measure", "torque", "torque", JToken.Parse("{\"value\":1.2,\"unit\":\"Nm\"}"), "UP5", false)));
await Step("add process item temperature", traceBiz.AddProcItemAsync(new Input_TraceInfo_AddProcItem("PIN-0001", "OP10", "ST1", "ACT1", "measure", "temperature", "temperature", new JValue(25), "UP6", false)));
// The same station, activity and key as the first torque item would be refused. DeleteExisting
// marks the old item deleted and adds the new one, so two torque items remain and step 129 must
// pick the live one.
await Step("add torque again with DeleteExisting", traceBiz.AddProcItemAsync(new Input_TraceInfo_AddProcItem("PIN-0001", "OP10", "ST1", "ACT1", "measure", "torque", "torque", JToken.Parse("{\"value\":1.5,\"unit\":\"Nm\"}"), "UP7", true)));
var temperature = trace.ProcItems.Single(i => i.Key == "temperature");
await Step("update temperature to 26", traceBiz.UpdateProcItemAsync(new Input_TraceInfo_UpdateProcItem(trace.Id, temperature.Id, new JValue(26))));
await Step("remove the live torque item", traceBiz.RemoveProcItemAsync(new Input_TraceInfo_RemoveProcItem(trace.Id, trace.ProcItems.Single(i => i.Key == "torque" && !i.IsDeleted).Id)));

await Step("force NG (scratch)", traceBiz.ForceOkNgAsync(new Input_TraceInfo_ForceOkNg(trace.Id, true, "scratch")));
await Step("force OK", traceBiz.ForceOkNgAsync(new Input_TraceInfo_ForceOkNg(trace.Id, false, "")));
await Step("force destroyed", traceBiz.ForceDestroyedAsync(new Input_TraceInfo_ForceDestroyed(trace.Id, true)));
// PIN-0001 is already bound, so a plain BindPIN would fail. The ForceUpdatePIN input goes through
// the same BindPinAsync and replaces the PIN.
await Step("force-update PIN to PIN-0002", traceBiz.BindPinAsync(new Input_TraceInfo_ForceUpdatePIN(trace.Id, "PIN-0002")));

WriteLine();
WriteLine($"trace {trace.Id}: PIN={trace.PIN} IsNg={trace.IsNg} NgReason='{trace.NgReason}' IsDestroyed={trace.IsDestroyed}");
// Removed entries stay in the lists, so only the ones not deleted are printed.
foreach (var i in trace.BomItems.Where(i => !i.IsDeleted))
    WriteLine($"  BOM  {i.Operation} {i.BomItemCode} SKU={i.SKU} consumption={i.Consumption} quota={i.Quota} description='{i.Description}'");
foreach (var i in trace.ProcItems.Where(i => !i.IsDeleted))
    WriteLine($"  PROC {i.Operation} {i.Key} = {i.Value.ToString(Formatting.None)}");
WriteLine($"outbox: {outbox.Events.Count} events");
foreach (var e in outbox.Events)
    WriteLine($"  {e.EventType} {e.Payload}");

// Awaits the call, prints [ok] or [fail] with the error code and message, and returns the value,
// or null on failure. The class constraint lets T? stand for that null.
static async Task<T?> Step<T>(string name, Task<FSharpResult<T, IDomainErr>> call) where T : class
{
    var result = await call;
    WriteLine(result.IsOk ? $"[ok]   {name}" : $"[fail] {name}: {result.ErrorValue.Code} {result.ErrorValue.Message}");
    return result.IsOk ? result.ResultValue : null;
}

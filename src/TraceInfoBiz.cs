/*
 * Turns trace-record requests into commands, runs them, and announces each change through an
 * outbox. For each operation, a private mapping method first loads the TraceInfo by id or PIN,
 * plus any BOM recipe or child item it needs, and yields either a command argument or a not-found
 * IDomainErr. A public overload taking the raw input chains that mapping into a second public
 * overload taking the command argument. That overload executes the command, saves changes where
 * this code asks for it, posts the resulting event under a fixed name, and returns the TraceInfo.
 * Each step is joined by SelectMany over Task of FSharpResult, so an Error from any step becomes
 * the final result and the later steps do not run.
 */
using System;
using Newtonsoft.Json;
using StdUnit.Zero.Core;
using Itminus.FSharpExtensions;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;


namespace MeldeRo.Traces.Core
{
    /// <summary>
    /// Every public method returns Task&lt;FSharpResult&lt;TraceInfo, IDomainErr&gt;&gt;, so
    /// callers see a missing record, a failed command or a failed outbox post as an Error value
    /// rather than a null.
    /// </summary>
    public class TraceInfoBiz : ITraceInfoBiz
    {
        /// <summary>
        /// Builds the localized not-found and 404 messages passed into every DummyErr and
        /// TraceInfoCmds error, and is handed to most commands' Execute.
        /// </summary>
        readonly IStringLocalizer<TraceInfoBiz> _localizer;
        /// <summary>
        /// Read through .Value on every AddBomItemAsync input call, so the DisableBomItemValidation
        /// switch is checked per request rather than fixed at construction.
        /// </summary>
        readonly IOptions<TraceSettings> _options;
        /// <summary>
        /// Source of every TraceInfo lookup, by id or by PIN, and the only place in this class
        /// where changes are saved.
        /// </summary>
        readonly ITraceInfoRepository _repo;
        /// <summary>
        /// Used only when creating a main trace record, to resolve the BOM recipe named by the
        /// input's BomCode.
        /// </summary>
        readonly IBomRecipeRepository _bomRepo;
        /// <summary>
        /// Receives one event per successful command, posted after the command and any save have
        /// succeeded.
        /// </summary>
        readonly StdUnit.Outbox.Core.IOutboxBiz _outboxBiz;

        public TraceInfoBiz(
            IStringLocalizer<TraceInfoBiz> localizer,
            IOptions<TraceSettings> options,
            ITraceInfoRepository repo,
            IBomRecipeRepository bomRepo,
            StdUnit.Outbox.Core.IOutboxBiz outboxBiz
        )
        {
            _localizer = localizer;
            _options = options;
            _repo = repo;
            _bomRepo = bomRepo;
            _outboxBiz = outboxBiz;
        }

        /// <summary>
        /// Resolves BomCode to a recipe before a new trace is built; an unknown code yields a
        /// not-found error keyed "Code==&lt;BomCode&gt;", and nothing is created.
        /// </summary>
        private async Task<FSharpResult<CmdArg_TraceInfo_AddMain, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_AddMain input)
        {
            var bomRecipe = await _bomRepo.FindByCodeAsync(input.BomCode);
            if (bomRecipe == null)
            {
                return IDomainFShaprExtensions.ZErr<CmdArg_TraceInfo_AddMain>(TraceInfoCmds.CreateTraceInfoNotFound(_localizer, $"Code=={input.BomCode}"));
            }
            return IDomainFShaprExtensions.ZOk<CmdArg_TraceInfo_AddMain>(new CmdArg_TraceInfo_AddMain(input.ProductLineCode, input.ProductCode, bomRecipe));
        }


        /// <summary>
        /// Execute builds the new TraceInfo (tr), AddAsync stores it with saveChanges: true, and
        /// WithOkResult passes tr on as pi2. TraceInfoCreated is therefore built from the stored
        /// instance and posted only after the add succeeded; the same pi2 is returned.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> AddTraceInfoMainAsync(CmdArg_TraceInfo_AddMain cmdArg) =>
                cmdArg.Execute().ToTask()
                .SelectMany(tr => _repo.AddAsync(tr, saveChanges: true).WithOkResult(tr), (tr, pi2) => (tr, pi2))
                .Select(i => (i, evt: new TraceEvents.TraceInfoCreated(i.pi2)))
                .SelectMany(i => _outboxBiz.PostAsync("TraceInfoCreated", i.evt), (i, o) => i.i.pi2);

        /// <summary>
        /// Input entry point: recipe lookup first, then the command overload; a missing recipe
        /// stops the chain before anything is stored.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> AddTraceInfoMainAsync(Input_TraceInfo_AddMain input) =>
                 MapInputToCmdArgAsync(input).SelectMany(cmdArg => this.AddTraceInfoMainAsync(cmdArg), (cmdArg, pi) => pi);


        /// <summary>
        /// Normal PIN binding: the record must exist by id, and forceUpdate is false, so the
        /// command itself decides whether an already bound PIN may be replaced.
        /// </summary>
        async Task<FSharpResult<CmdArg_TraceInfo_BindPIN, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_BindPIN input)
        {
            var rootItem = await _repo.FindAsync(input.TraceInfoId);
            if (rootItem == null)
            {
                return IDomainFShaprExtensions.ZErr<CmdArg_TraceInfo_BindPIN>(TraceInfoCmds.CreateTraceInfoNotFound(_localizer, $"Id={input.TraceInfoId}"));
            }
            return IDomainFShaprExtensions.ZOk<CmdArg_TraceInfo_BindPIN>(new CmdArg_TraceInfo_BindPIN(rootItem, input.PIN, forceUpdate: false));
        }

        /// <summary>
        /// Same lookup as the normal binding but with forceUpdate true; this is the only difference
        /// between the two input types once mapped.
        /// </summary>
        async Task<FSharpResult<CmdArg_TraceInfo_BindPIN, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_ForceUpdatePIN input)
        {
            var rootItem = await _repo.FindAsync(input.TraceInfoId);
            if (rootItem == null)
            {
                return IDomainFShaprExtensions.ZErr<CmdArg_TraceInfo_BindPIN>(TraceInfoCmds.CreateTraceInfoNotFound(_localizer, $"Id={input.TraceInfoId}"));
            }
            return IDomainFShaprExtensions.ZOk<CmdArg_TraceInfo_BindPIN>(new CmdArg_TraceInfo_BindPIN(rootItem, input.PIN, forceUpdate: true));
        }

        /// <summary>
        /// The event comes from the command's own success value (cmdsucc.Event) rather than being
        /// built here. The returned TraceInfo is cmdArg.TraceInfo, the instance the command ran
        /// against.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> BindPinAsync(CmdArg_TraceInfo_BindPIN cmdArg) =>
            cmdArg.Execute(_localizer)
                .ToTask()
                .Select(cmdsucc => (cmdsucc, cmdsucc.Event))
                .SelectMany(i => _outboxBiz.PostAsync("TraceInfoPinBound", i.Event), (i, o) => cmdArg.TraceInfo);

        /// <summary>
        /// Both BindPinAsync input overloads meet in the same command overload, so they post the
        /// same "TraceInfoPinBound" event name.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> BindPinAsync(Input_TraceInfo_BindPIN input)
            => MapInputToCmdArgAsync(input).SelectMany(cmdArg => BindPinAsync(cmdArg), (cmdArg, pi) => pi);

        /// <summary>
        /// Forced variant; differs from the overload above only through the forceUpdate flag set in
        /// its mapping.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> BindPinAsync(Input_TraceInfo_ForceUpdatePIN input)
        => MapInputToCmdArgAsync(input).SelectMany(cmdArg => BindPinAsync(cmdArg), (cmdArg, pi) => pi);

        /// <summary>
        /// Validating mapping keyed by PIN. It needs the trace and a recipe item matching
        /// BomItemCode, and a missing item gives a 404 DummyErr. A Consumption of exactly zero is
        /// replaced by the recipe item's Quota: with Quota 2.5, input 0 becomes 2.5, while input 3
        /// stays 3.
        /// </summary>
        private Task<FSharpResult<CmdArg_TraceInfo_AddBomItem_WithValidation, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_AddBomItem_UsingPIN input) =>
              _repo.FindWithPINAsync(input.PIN)
                 .MapNullableToResult<TraceInfo, IDomainErr>(() => TraceInfoCmds.CreateTraceInfoNotFound(_localizer, "PIN=" + input.PIN))
                 .SelectMany(
                 pi => TraceInfoExtensions.GetBomRecipeItem(pi, input.BomItemCode).MapNullableToResult<BomRecipeItem, IDomainErr>(() =>
                        new DummyErr("404", _localizer[RecipeLocalizationDefines.指定的BOM子项不存在, $"BomItemCode={input.BomItemCode}"])).ToTask(), (pi, bomRecipeItem) => (pi, bomRecipeItem))
                 .Select(i => (i, consumption: input.Consumption == decimal.Zero ? i.bomRecipeItem.Quota : input.Consumption))
                 .Select(i => new CmdArg_TraceInfo_AddBomItem_WithValidation(
                        i.i.pi,
                        input.OperationCode,
                        input.StationCode,
                        input.ActivityCode,
                        input.ActivityKind,
                        input.ActivityName,
                        i.i.bomRecipeItem,
                        input.TraceType,
                        input.SKU,
                        i.consumption,
                        input.UploadCode
                    ))
                 ;
        /// <summary>
        /// Same validating mapping as the PIN version, but the trace is found by TraceInfoId. The
        /// same zero-to-Quota rule applies to Consumption.
        /// </summary>
        private Task<FSharpResult<CmdArg_TraceInfo_AddBomItem_WithValidation, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_AddBomItem input) =>
             _repo.FindAsync(input.TraceInfoId)
                .MapNullableToResult<TraceInfo, IDomainErr>(() => TraceInfoCmds.CreateTraceInfoNotFound(_localizer, $"id={input.TraceInfoId}"))
                .SelectMany(
                    pi => TraceInfoExtensions.GetBomRecipeItem(pi, input.BomItemCode).MapNullableToResult<BomRecipeItem, IDomainErr>(() =>
                        new DummyErr("404", _localizer[RecipeLocalizationDefines.指定的BOM子项不存在, $"BomItemCode={input.BomItemCode}"])).ToTask(), (pi, bomRecipeItem) => (pi, bomRecipeItem))
                .Select(i => (i, consumption: input.Consumption == decimal.Zero ? i.bomRecipeItem.Quota : input.Consumption))
                .Select(i => new CmdArg_TraceInfo_AddBomItem_WithValidation(
                       i.i.pi,
                       input.OperationCode,
                       input.StationCode,
                       input.ActivityCode,
                       input.ActivityKind,
                       input.ActivityName,
                       i.i.bomRecipeItem,
                       input.TraceType,
                       input.SKU,
                       i.consumption,
                       input.UploadCode
                   ))
                ;

        /// <summary>
        /// Non-validating mapping keyed by PIN. Only the trace must exist, and BomItemCode is
        /// passed as a raw string with no recipe lookup. Consumption is taken as given, so zero
        /// stays zero, and a null Description becomes an empty string.
        /// </summary>
        private Task<FSharpResult<CmdArg_TraceInfo_AddBomItem_WithoutValidation, IDomainErr>> MapInputToCmdArgWithoutValidationAsync(Input_TraceInfo_AddBomItem_UsingPIN input) =>
            _repo.FindWithPINAsync(input.PIN)
               .MapNullableToResult<TraceInfo, IDomainErr>(() => TraceInfoCmds.CreateTraceInfoNotFound(_localizer, "PIN=" + input.PIN))
               .Select(pi => new CmdArg_TraceInfo_AddBomItem_WithoutValidation(
                       pi,
                       input.OperationCode,
                       input.StationCode,
                       input.ActivityCode,
                       input.ActivityKind,
                       input.ActivityName,
                       input.BomItemCode,
                       input.TraceType,
                       input.SKU,
                       input.Consumption,
                       input.UploadCode,
                       input.Description ?? string.Empty
                   ))
               ;

        /// <summary>
        /// Non-validating mapping keyed by TraceInfoId, with the same rules as the PIN version: no
        /// recipe-item check, no Quota default, and null Description turned into an empty string.
        /// </summary>
        private Task<FSharpResult<CmdArg_TraceInfo_AddBomItem_WithoutValidation, IDomainErr>> MapInputToCmdArgWithoutValidationAsync(Input_TraceInfo_AddBomItem input) =>
           _repo.FindAsync(input.TraceInfoId)
              .MapNullableToResult<TraceInfo, IDomainErr>(() => TraceInfoCmds.CreateTraceInfoNotFound(_localizer, $"id={input.TraceInfoId}"))
              .Select(
                  pi => new CmdArg_TraceInfo_AddBomItem_WithoutValidation(
                       pi,
                       input.OperationCode,
                       input.StationCode,
                       input.ActivityCode,
                       input.ActivityKind,
                       input.ActivityName,
                       input.BomItemCode,
                       input.TraceType,
                       input.SKU,
                       input.Consumption,
                       input.UploadCode,
                       input.Description ?? string.Empty
                   ))
              ;

        /// <summary>
        /// Execute yields the added item. SaveChangesAsync then runs and WithOkResult replaces its
        /// result with the trace, so the TraceInfoBomItemAdded event is only built and posted once
        /// the save succeeded.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> AddBomItemAsync(CmdArg_TraceInfo_AddBomItem_WithValidation cmdArg) =>
           cmdArg.Execute(_localizer).ToTask()
                .SelectMany(item => _repo.SaveChangesAsync().WithOkResult(cmdArg.TraceInfo), (item, saved) => (item, saved))
                .Select(i => (i, evt: new TraceEvents.TraceInfoBomItemAdded(i.saved, i.item)))
                .SelectMany(i => _outboxBiz.PostAsync("TraceInfoBomItemAdded", i.evt), (i, o) => cmdArg.TraceInfo);

        /// <summary>
        /// Same save-then-post sequence as the validating overload, and the same event name, so
        /// consumers of the outbox cannot tell which path added the item.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> AddBomItemAsync(CmdArg_TraceInfo_AddBomItem_WithoutValidation cmdArg) =>
           cmdArg.Execute(_localizer).ToTask()
                .SelectMany(item => _repo.SaveChangesAsync().WithOkResult(cmdArg.TraceInfo), (item, saved) => (item, saved))
                .Select(i => (i, evt: new TraceEvents.TraceInfoBomItemAdded(i.saved, i.item)))
                .SelectMany(i => _outboxBiz.PostAsync("TraceInfoBomItemAdded", i.evt), (i, o) => cmdArg.TraceInfo);

        /// <summary>
        /// The option picks the mapping: with validation disabled, the BOM item is not checked
        /// against the recipe and Consumption keeps its input value. Otherwise the recipe item must
        /// exist, and zero Consumption falls back to its Quota.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> AddBomItemAsync(Input_TraceInfo_AddBomItem input)
        {
            if (_options.Value.DisableBomItemValidation)
            {
                return MapInputToCmdArgWithoutValidationAsync(input).SelectMany(cmd => this.AddBomItemAsync(cmd), (cmd, handled) => handled);
            }
            return MapInputToCmdArgAsync(input).SelectMany(cmd => this.AddBomItemAsync(cmd), (cmd, handled) => handled);
        }

        /// <summary>
        /// PIN-keyed twin of the method above, with the same option check on each call.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> AddBomItemAsync(Input_TraceInfo_AddBomItem_UsingPIN input)
        {
            if (_options.Value.DisableBomItemValidation)
            {
                return MapInputToCmdArgWithoutValidationAsync(input).SelectMany(cmd => this.AddBomItemAsync(cmd), (cmd, handled) => handled);
            }
            return MapInputToCmdArgAsync(input).SelectMany(cmd => this.AddBomItemAsync(cmd), (cmd, handled) => handled);
        }

        /// <summary>
        /// Reached only after mapping has found both the trace and the old BOM item; the command's
        /// Event is posted as "TraceInfoBomItemUpdated".
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> UpdateBomItemAsync(CmdArg_TraceInfo_UpdateBomItem cmdArg) =>
            cmdArg.Execute(_localizer).ToTask()
                 .Select(cmdSucc => (cmdSucc, cmdSucc.Event))
                 .SelectMany(i => _outboxBiz.PostAsync("TraceInfoBomItemUpdated", i.Event), (i, o) => cmdArg.TraceInfo);

        /// <summary>
        /// Looks up the trace by PIN and then the existing BOM item by operation and item code.
        /// Either lookup failing returns a not-found error, and no command is built.
        /// </summary>
        async Task<FSharpResult<CmdArg_TraceInfo_UpdateBomItem, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_UpdateBomItem_UsingPIN input)
        {
            // Returns a 404 error when GetBomItems returns null or an empty sequence; with several
            // matches, only the first is updated.
            FSharpResult<TraceBomItem, IDomainErr> FindOldBomItem(TraceInfo tr, string operation, string bomItemCode)
            {
                var bomItem = TraceInfoExtensions.GetBomItems(tr, operation, bomItemCode)?.FirstOrDefault();
                return bomItem.MapNullableToResult<TraceBomItem, IDomainErr>(() =>
                    new DummyErr("404", _localizer[TraceInfoLocalizationDefines.物料装配项_不存在, "Operation=" + operation + "&BomItemCode=" + bomItemCode]));
            }

            // SKU, Consumption and Description are passed unchanged, so unlike the add path, a
            // zero Consumption is not replaced by a quota here.
            return await _repo.FindWithPINAsync(input.PIN)
                       .MapNullableToResult<TraceInfo, IDomainErr>(() => TraceInfoCmds.CreateTraceInfoNotFound(_localizer, "PIN=" + input.PIN))
                       .SelectMany(tr => FindOldBomItem(tr, input.OperationCode, input.BomItemCode).ToTask(), (tr, oldBomItem) => (tr, oldBomItem))
                       .Select(i => new CmdArg_TraceInfo_UpdateBomItem(i.tr, i.oldBomItem, input.SKU, input.Consumption, input.Description))
                       ;
        }
        /// <summary>
        /// Maps by PIN, then runs the update command; an Error from either stage is the awaited
        /// result.
        /// </summary>
        public async Task<FSharpResult<TraceInfo, IDomainErr>> UpdateBomItemAsync(Input_TraceInfo_UpdateBomItem_UsingPIN input) => await MapInputToCmdArgAsync(input)
                    .SelectMany(cmdarg => this.UpdateBomItemAsync(cmdarg), (cmdarg, tr) => tr);

        /// <summary>
        /// Removal is keyed by TraceInfoId and the child's Id. The trace must load first, because
        /// the item is searched only in that trace's BomItems.
        /// </summary>
        async Task<FSharpResult<CmdArg_TraceInfo_RemoveBomItem, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_RemoveBomItem input)
        {
            var traceInfo = await _repo.FindAsync(input.TraceInfoId);
            if (traceInfo == null)
            {
                return IDomainFShaprExtensions.ZErr<CmdArg_TraceInfo_RemoveBomItem>(TraceInfoCmds.CreateTraceInfoNotFound(_localizer, $"TraceId={input.TraceInfoId}"));
            }
            // A null BomItems collection is treated the same as no matching Id and ends in the 404
            // branch below.
            var bomItem = traceInfo.BomItems?.FirstOrDefault(i => i.Id == input.BomItemId);
            if (bomItem == null)
            {
                return IDomainFShaprExtensions.ZErr<CmdArg_TraceInfo_RemoveBomItem>(new DummyErr("404", _localizer[TraceInfoLocalizationDefines.物料装配项_不存在, $"BomItemId={input.BomItemId}"]));
            }
            return IDomainFShaprExtensions.ZOk<CmdArg_TraceInfo_RemoveBomItem>(new CmdArg_TraceInfo_RemoveBomItem(traceInfo, bomItem));
        }

        /// <summary>
        /// Posts the command's own Event as "TraceInfoBomItemRemoved" and returns the trace the
        /// command ran against.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> RemoveBomItemAsync(CmdArg_TraceInfo_RemoveBomItem cmdArg) =>
            cmdArg.Execute(_localizer).ToTask()
                .Select(cmdSucc => (cmdSucc, cmdSucc.Event))
                .SelectMany(i => _outboxBiz.PostAsync("TraceInfoBomItemRemoved", i.Event), (i, o) => cmdArg.TraceInfo);


        /// <summary>
        /// Chains the id-based lookup into the removal command; a missing trace or item means no
        /// command runs and nothing is posted.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> RemoveBomItemAsync(Input_TraceInfo_RemoveBomItem input) =>
             MapInputToCmdArgAsync(input).SelectMany(cmd => this.RemoveBomItemAsync(cmd), (cmd, handled) => handled);

        /// <summary>
        /// Process items are attached by PIN. Every input field is passed straight through,
        /// including DeleteExisting, which the command receives unchanged.
        /// </summary>
        async Task<FSharpResult<CmdArg_TraceInfo_AddProcItem, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_AddProcItem input)
        {
            var traceInfo = await _repo.FindWithPINAsync(input.PIN);
            if (traceInfo == null)
            {
                return IDomainFShaprExtensions.ZErr<CmdArg_TraceInfo_AddProcItem>(TraceInfoCmds.CreateTraceInfoNotFound(_localizer, "PIN=" + input.PIN));
            }
            return IDomainFShaprExtensions.ZOk<CmdArg_TraceInfo_AddProcItem>(new CmdArg_TraceInfo_AddProcItem(
                traceInfo,
                input.OperationCode,
                input.Station,
                input.ActivityCode,
                input.ActivityKind,
                input.ActivityName,
                input.Key,
                input.Value,
                input.UploadCode,
                input.DeleteExisting
                ));
        }
        /// <summary>
        /// Same shape as AddBomItemAsync: execute, save, then build TraceInfoProcItemAdded from the
        /// saved trace and the new item, so a failed save prevents the post.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> AddProcItemAsync(CmdArg_TraceInfo_AddProcItem arg) =>
                   arg.Execute(_localizer).ToTask()
                   .SelectMany(item => _repo.SaveChangesAsync().WithOkResult(arg.TraceInfo), (item, saved) => (item, saved))
                   .Select(i => (i, evt: new TraceEvents.TraceInfoProcItemAdded(i.saved, i.item)))
                   .SelectMany(i => _outboxBiz.PostAsync("TraceInfoProcItemAdded", i.evt), (i, o) => arg.TraceInfo);

        /// <summary>
        /// Maps by PIN, then runs the add command.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> AddProcItemAsync(Input_TraceInfo_AddProcItem input) =>
             MapInputToCmdArgAsync(input).SelectMany(cmd => this.AddProcItemAsync(cmd), (cmd, handled) => handled);

        /// <summary>
        /// Looks up the trace by id, then the process item by its own Id within that trace's
        /// ProcItems.
        /// </summary>
        async Task<FSharpResult<CmdArg_TraceInfo_RemoveProcItem, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_RemoveProcItem input)
        {
            var traceInfo = await _repo.FindAsync(input.TraceInfoId);
            if (traceInfo == null)
            {
                return IDomainFShaprExtensions.ZErr<CmdArg_TraceInfo_RemoveProcItem>(TraceInfoCmds.CreateTraceInfoNotFound(_localizer, $"TraceId={input.TraceInfoId}"));
            }
            // A null ProcItems collection counts as not found, giving the localized 404 error
            // rather than an exception.
            var procItem = traceInfo.ProcItems?.FirstOrDefault(i => i.Id == input.ProcItemId);
            if (procItem == null)
            {
                return IDomainFShaprExtensions.ZErr<CmdArg_TraceInfo_RemoveProcItem>(new DummyErr("404", _localizer[TraceInfoLocalizationDefines.过程信息项_不存在, $"ProcItemid={input.ProcItemId}"]));
            }
            return IDomainFShaprExtensions.ZOk<CmdArg_TraceInfo_RemoveProcItem>(new CmdArg_TraceInfo_RemoveProcItem(traceInfo, procItem));
        }

        /// <summary>
        /// Posts the command's Event as "TraceInfoProcItemRemoved" once the command succeeds.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> RemoveProcItemAsync(CmdArg_TraceInfo_RemoveProcItem cmdArg) =>
            cmdArg.Execute(_localizer).ToTask()
                .Select(cmdSucc => (cmdSucc, cmdSucc.Event))
                .SelectMany(i => _outboxBiz.PostAsync("TraceInfoProcItemRemoved", i.Event), (i, o) => cmdArg.TraceInfo);


        /// <summary>
        /// Chains the lookup into the removal command.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> RemoveProcItemAsync(Input_TraceInfo_RemoveProcItem input) =>
             MapInputToCmdArgAsync(input).SelectMany(cmd => this.RemoveProcItemAsync(cmd), (cmd, handled) => handled);

        /// <summary>
        /// Only the command's result decides success; its Event is posted as
        /// "TraceInfoProcItemUpdated".
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> UpdateProcItemAsync(CmdArg_TraceInfo_UpdateProcItem cmdArg) =>
          cmdArg.Execute(_localizer).ToTask()
               .Select(cmdSucc => (cmdSucc, cmdSucc.Event))
               .SelectMany(i => _outboxBiz.PostAsync("TraceInfoProcItemUpdated", i.Event), (i, o) => cmdArg.TraceInfo);

        /// <summary>
        /// Named MapInputAsync rather than MapInputToCmdArgAsync, but it follows the same pattern:
        /// the trace by id, then the process item by Id, then a command carrying the new Value.
        /// </summary>
        async Task<FSharpResult<CmdArg_TraceInfo_UpdateProcItem, IDomainErr>> MapInputAsync(Input_TraceInfo_UpdateProcItem input)
        {
            var traceInfo = await _repo.FindAsync(input.TraceInfoId);
            if (traceInfo == null)
            {
                return IDomainFShaprExtensions.ZErr<CmdArg_TraceInfo_UpdateProcItem>(TraceInfoCmds.CreateTraceInfoNotFound(_localizer, $"TraceId={input.TraceInfoId}"));
            }
            var procItem = traceInfo.ProcItems?.FirstOrDefault(i => i.Id == input.ProcItemId);
            if (procItem == null)
            {
                return IDomainFShaprExtensions.ZErr<CmdArg_TraceInfo_UpdateProcItem>(new DummyErr("404", _localizer[TraceInfoLocalizationDefines.过程信息项_不存在, $"ProcItemid={input.ProcItemId}"]));
            }
            return IDomainFShaprExtensions.ZOk<CmdArg_TraceInfo_UpdateProcItem>(new CmdArg_TraceInfo_UpdateProcItem(traceInfo, procItem, input.Value));
        }

        /// <summary>
        /// Awaits the mapping and the update chain; the first Error met is returned.
        /// </summary>
        public async Task<FSharpResult<TraceInfo, IDomainErr>> UpdateProcItemAsync(Input_TraceInfo_UpdateProcItem input) =>
             await MapInputAsync(input).SelectMany(cmdarg => this.UpdateProcItemAsync(cmdarg), (cmdarg, u) => u);


        /// <summary>
        /// Unlike most handlers here, the returned trace is the one inside the command's success
        /// value (cmdSucc.TraceInfo), not cmdArg.TraceInfo.
        /// </summary>
        public async Task<FSharpResult<TraceInfo, IDomainErr>> ForceOkNgAsync(CmdArg_TraceInfo_ForceOkNg cmdArg) =>
            await cmdArg.Execute().ToTask()
                .Select(cmdSucc => (cmdSucc, cmdSucc.Event))
                .SelectMany(i => _outboxBiz.PostAsync("TraceInfoIsNgStateChanged", i.Event), (i, o) => i.cmdSucc.TraceInfo);

        /// <summary>
        /// Only the trace needs to exist; IsNg and NgReason go to the command unchanged.
        /// </summary>
        private Task<FSharpResult<CmdArg_TraceInfo_ForceOkNg, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_ForceOkNg input) =>
            _repo.FindAsync(input.TraceInfoId).MapNullableToResult<TraceInfo, IDomainErr>(() => TraceInfoCmds.CreateTraceInfoNotFound(_localizer, $"TraceId={input.TraceInfoId}"))
                .Select(pi => new CmdArg_TraceInfo_ForceOkNg(pi, input.IsNg, input.NgReason))
                ;

        /// <summary>
        /// Looks up the trace by id, then applies the forced OK/NG state.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> ForceOkNgAsync(Input_TraceInfo_ForceOkNg input) =>
              MapInputToCmdArgAsync(input).SelectMany(cmdArg => this.ForceOkNgAsync(cmdArg), (cmdArg, x) => x);

        /// <summary>
        /// Posts "TraceInfoIsDestroyedStatusChanged" and returns the trace carried in the success
        /// value, as ForceOkNgAsync does.
        /// </summary>
        public async Task<FSharpResult<TraceInfo, IDomainErr>> ForceDestroyedAsync(CmdArg_TraceInfo_ForceDestroyed cmdArg) =>
            await cmdArg.Execute().ToTask()
                .Select(succ => (succ, evt: succ.Event))
                .SelectMany(i => _outboxBiz.PostAsync("TraceInfoIsDestroyedStatusChanged", i.evt), (i, o) => i.succ.TraceInfo);

        /// <summary>
        /// Wraps the found trace and the requested Destroyed flag; a missing id yields the
        /// not-found error keyed "TraceId=".
        /// </summary>
        private Task<FSharpResult<CmdArg_TraceInfo_ForceDestroyed, IDomainErr>> MapInputToCmdArgAsync(Input_TraceInfo_ForceDestroyed input) =>
           _repo.FindAsync(input.TraceInfoId)
              .MapNullableToResult<TraceInfo, IDomainErr>(() => TraceInfoCmds.CreateTraceInfoNotFound(_localizer, $"TraceId={input.TraceInfoId}"))
              .Select(pi => new CmdArg_TraceInfo_ForceDestroyed(pi, input.Destroyed))
              ;

        /// <summary>
        /// Entry point for the destroyed flag; it goes through the same lookup, execute and post
        /// sequence as the other forced changes.
        /// </summary>
        public Task<FSharpResult<TraceInfo, IDomainErr>> ForceDestroyedAsync(Input_TraceInfo_ForceDestroyed input)
            => MapInputToCmdArgAsync(input).SelectMany(cmdArg => this.ForceDestroyedAsync(cmdArg), (cmdArg, x) => x);


    }
}

/*
 * Declares the business operations on trace records. These create a record, bind a PIN, force its
 * destroyed or OK/NG state, and add, remove or update its BOM and process items. Every operation
 * returns, asynchronously, an F# Result holding the resulting trace record or a domain error. Most
 * operations come as pairs of overloads, one taking a command argument and one taking an input
 * form. The type aliases above shorten those type names.
 */
namespace MeldeRo.Traces.Core;

using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using ArgForm = CmdArg_TraceInfo_AddMain;
using DataForm = Input_TraceInfo_AddMain;
using ArgBindPin = CmdArg_TraceInfo_BindPIN;
using DataBindPin = Input_TraceInfo_BindPIN;
using ArgForceDestroyed = CmdArg_TraceInfo_ForceDestroyed;
using DataForceDestroyed = Input_TraceInfo_ForceDestroyed;
using ArgForceOkNg = CmdArg_TraceInfo_ForceOkNg;
using DataForceOkNg = Input_TraceInfo_ForceOkNg;
using DataAddBomItem = Input_TraceInfo_AddBomItem;
using ArgAddBomItemValidate = CmdArg_TraceInfo_AddBomItem_WithValidation;
using ArgAddBomItemNoValidate = CmdArg_TraceInfo_AddBomItem_WithoutValidation;
using DataAddBomItemPin = Input_TraceInfo_AddBomItem_UsingPIN;
using ArgRemoveBomItem = CmdArg_TraceInfo_RemoveBomItem;
using DataRemoveBomItem = Input_TraceInfo_RemoveBomItem;
using ArgUpdateBomItem = CmdArg_TraceInfo_UpdateBomItem;
using DataUpdateBomItem = Input_TraceInfo_UpdateBomItem_UsingPIN;
using ArgAddProcItem = CmdArg_TraceInfo_AddProcItem;
using DataAddProcItem = Input_TraceInfo_AddProcItem;
using ArgRemoveProcItem = CmdArg_TraceInfo_RemoveProcItem;
using DataRemoveProcItem = Input_TraceInfo_RemoveProcItem;
using ArgUpdateProcItem = CmdArg_TraceInfo_UpdateProcItem;
using DataUpdateProcItem = Input_TraceInfo_UpdateProcItem;
using StdUnit.Zero.Core;

/// <summary>
/// Overloads are chosen by argument type at compile time. A new command or input type therefore
/// needs its own member here, and that member must be added to every implementation of this
/// interface.
/// </summary>
public interface ITraceInfoBiz{
    Task<FSharpResult<TraceInfo, IDomainErr>> AddTraceInfoMainAsync(ArgForm cmdArg);             // form
    Task<FSharpResult<TraceInfo, IDomainErr>> AddTraceInfoMainAsync(DataForm input);             // form
    Task<FSharpResult<TraceInfo, IDomainErr>> BindPinAsync(ArgBindPin cmdArg);                  // product
    Task<FSharpResult<TraceInfo, IDomainErr>> BindPinAsync(DataBindPin input);                  // product
    /// <summary>
    /// This third BindPinAsync overload takes the force-update PIN input type directly, without an
    /// alias. Callers reach it only by passing that exact type.
    /// </summary>
    Task<FSharpResult<TraceInfo, IDomainErr>> BindPinAsync(Input_TraceInfo_ForceUpdatePIN input);// product
    Task<FSharpResult<TraceInfo, IDomainErr>> ForceDestroyedAsync(ArgForceDestroyed cmdArg);     // product
    Task<FSharpResult<TraceInfo, IDomainErr>> ForceDestroyedAsync(DataForceDestroyed input);     // product
    Task<FSharpResult<TraceInfo, IDomainErr>> ForceOkNgAsync(ArgForceOkNg cmdArg);               // product
    Task<FSharpResult<TraceInfo, IDomainErr>> ForceOkNgAsync(DataForceOkNg input);               // product
    /// <summary>
    /// AddBomItemAsync has four overloads, split by type: two input forms, the plain one and the
    /// PIN-based one, and two command arguments. As their type names state, one command argument is
    /// with validation and one is without.
    /// </summary>
    Task<FSharpResult<TraceInfo, IDomainErr>> AddBomItemAsync(DataAddBomItem input);             // bom
    Task<FSharpResult<TraceInfo, IDomainErr>> AddBomItemAsync(DataAddBomItemPin input);          // bom
    Task<FSharpResult<TraceInfo, IDomainErr>> AddBomItemAsync(ArgAddBomItemValidate cmdArg);     // bom
    Task<FSharpResult<TraceInfo, IDomainErr>> AddBomItemAsync(ArgAddBomItemNoValidate cmdArg);   // bom
    Task<FSharpResult<TraceInfo, IDomainErr>> RemoveBomItemAsync(ArgRemoveBomItem cmdArg);       // bom
    Task<FSharpResult<TraceInfo, IDomainErr>> RemoveBomItemAsync(DataRemoveBomItem input);       // bom
    Task<FSharpResult<TraceInfo, IDomainErr>> UpdateBomItemAsync(ArgUpdateBomItem cmdArg);       // bom
    /// <summary>
    /// Unlike RemoveBomItemAsync, whose input overload takes the plain input, this input overload
    /// takes the PIN-based update input type.
    /// </summary>
    Task<FSharpResult<TraceInfo, IDomainErr>> UpdateBomItemAsync(DataUpdateBomItem input);       // bom
    Task<FSharpResult<TraceInfo, IDomainErr>> AddProcItemAsync(ArgAddProcItem arg);              // proc
    Task<FSharpResult<TraceInfo, IDomainErr>> AddProcItemAsync(DataAddProcItem input);           // proc
    Task<FSharpResult<TraceInfo, IDomainErr>> RemoveProcItemAsync(ArgRemoveProcItem cmdArg);     // proc
    Task<FSharpResult<TraceInfo, IDomainErr>> RemoveProcItemAsync(DataRemoveProcItem input);     // proc
    Task<FSharpResult<TraceInfo, IDomainErr>> UpdateProcItemAsync(ArgUpdateProcItem cmdArg);     // proc
    Task<FSharpResult<TraceInfo, IDomainErr>> UpdateProcItemAsync(DataUpdateProcItem input);     // proc
}

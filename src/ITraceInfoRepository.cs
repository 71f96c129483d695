/*
 * Declares persistence for Guid-keyed trace records, adding lookup by PIN, paged listing, and a
 * search returning the ids of expired records.
 */
namespace MeldeRo.Traces.Core {
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using StdUnit.Zero.Core;

/// <summary>
/// Page and Size carry the paging request passed to PaginateAsync.
/// </summary>
public record QryTraceInfoList(int Page, int Size);

public interface ITraceInfoRepository: IRepository<Guid, TraceInfo>
{
    Task<TraceInfo> FindWithPINAsync(string PIN);
    Task<StdUnit.Zero.Shared.PagedList<TraceInfo>> PaginateAsync(QryTraceInfoList qry);
    Task<IList<Guid>> SearchExpiredRecordsAsync(int expiry, int limit);
}
}

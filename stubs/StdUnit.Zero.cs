// Stand-in for the StdUnit.Zero package, which no registry serves here.
// Only the members that src/ calls, written from how it calls them.
using Microsoft.FSharp.Core;

namespace StdUnit.Zero.Core
{
    public interface IDomainErr
    {
        string Code { get; }
        string Message { get; }
    }

    public class DummyErr : IDomainErr
    {
        public DummyErr(string code, string desc)
        {
            Code = code;
            Message = desc;
        }

        public string Code { get; }
        public string Message { get; }
    }

    public static class IDomainFShaprExtensions
    {
        public static FSharpResult<T, IDomainErr> ZOk<T>(this T value) => FSharpResult<T, IDomainErr>.NewOk(value);

        public static FSharpResult<T, IDomainErr> ZErr<T>(this IDomainErr err) => FSharpResult<T, IDomainErr>.NewError(err);

        /// <summary>Awaits the task, then gives Ok with the value.</summary>
        public static async Task<FSharpResult<T, IDomainErr>> WithOkResult<T>(this Task task, T value)
        {
            await task;
            return value.ZOk();
        }
    }

    public interface IRepository<TKey, TEntity>
    {
        Task<TEntity> FindAsync(TKey key);
        Task AddAsync(TEntity entity, bool saveChanges);
        Task SaveChangesAsync();
    }
}

namespace StdUnit.Zero.Shared
{
    /// <summary>One page of items.</summary>
    public record PagedList<T>(IReadOnlyList<T> Items, int Page, int Size, int Total);
}

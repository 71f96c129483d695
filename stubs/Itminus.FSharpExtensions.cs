// Stand-in for the Itminus.FSharpExtensions package, which no registry serves here.
// Only the members that src/ calls, written from how it calls them: the first error stops a chain.
using Microsoft.FSharp.Core;

namespace Itminus.FSharpExtensions;

public static class FSharpResultFactory
{
    public static FSharpResult<T, E> ToOkResult<T, E>(this T value) => FSharpResult<T, E>.NewOk(value);
}

public static class FSharpResultTaskExtensions
{
    public static Task<FSharpResult<T, E>> ToTask<T, E>(this FSharpResult<T, E> result) => Task.FromResult(result);

    public static async Task<FSharpResult<U, E>> Select<T, U, E>(this Task<FSharpResult<T, E>> task, Func<T, U> selector)
    {
        var result = await task;
        return result.IsOk ? FSharpResult<U, E>.NewOk(selector(result.ResultValue)) : FSharpResult<U, E>.NewError(result.ErrorValue);
    }

    public static async Task<FSharpResult<V, E>> SelectMany<T, U, V, E>(
        this Task<FSharpResult<T, E>> task, Func<T, Task<FSharpResult<U, E>>> selector, Func<T, U, V> resultSelector)
    {
        var first = await task;
        if (first.IsError) return FSharpResult<V, E>.NewError(first.ErrorValue);
        var second = await selector(first.ResultValue);
        return second.IsOk ? FSharpResult<V, E>.NewOk(resultSelector(first.ResultValue, second.ResultValue)) : FSharpResult<V, E>.NewError(second.ErrorValue);
    }

    public static FSharpResult<T, E> MapNullableToResult<T, E>(this T? value, Func<E> error) where T : class
        => value is null ? FSharpResult<T, E>.NewError(error()) : FSharpResult<T, E>.NewOk(value);

    public static async Task<FSharpResult<T, E>> MapNullableToResult<T, E>(this Task<T> task, Func<E> error) where T : class
        => (await task).MapNullableToResult(error);
}

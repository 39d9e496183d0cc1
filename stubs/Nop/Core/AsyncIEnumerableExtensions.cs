// Stand-in for nopCommerce's Nop.Core: the async projection helper it declares in namespace System.Linq.
namespace System.Linq;

public static class AsyncIEnumerableExtensions
{
    /// <summary>
    /// Projects each element with an asynchronous selector, one element after the other.
    /// </summary>
    public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source,
        Func<TSource, ValueTask<TResult>> predicate)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(predicate);

        foreach (var item in source)
            yield return await predicate(item);
    }
}

// Stand-in for nopCommerce's Nop.Data: the async query helpers it declares in namespace System.Linq.
using System.Linq.Expressions;
using LinqToDB.Async;
using LinqToDB.Internal.Async;
using Nop.Core;

namespace System.Linq;

/// <summary>
/// Async query helpers. A linq2db query runs asynchronously on the database; any other query
/// provider (e.g. an in-memory list) is evaluated synchronously.
/// </summary>
public static class AsyncIQueryableExtensions
{
    public static async Task<IPagedList<T>> ToPagedListAsync<T>(this IQueryable<T> source, int pageIndex, int pageSize,
        bool getOnlyTotalCount = false)
    {
        // A null source throws here, unlike nopCommerce, which returns an empty page for a null
        // source.
        ArgumentNullException.ThrowIfNull(source);

        pageIndex = Math.Max(pageIndex, 0);
        pageSize = Math.Max(pageSize, 1);

        var totalCount = await source.CountAsync();
        if (getOnlyTotalCount)
            return new PagedList<T>([], pageIndex, pageSize, totalCount);

        var skip = (int)Math.Min((long)pageIndex * pageSize, int.MaxValue);
        var items = await source.Skip(skip).Take(pageSize).ToListAsync();

        return new PagedList<T>(items, pageIndex, pageSize, totalCount);
    }

    public static Task<List<TSource>> ToListAsync<TSource>(this IQueryable<TSource> source)
    {
        ArgumentNullException.ThrowIfNull(source);

        return IsLinqToDb(source) ? AsyncExtensions.ToListAsync(source) : Task.FromResult(source.ToList());
    }

    public static Task<TSource> FirstOrDefaultAsync<TSource>(this IQueryable<TSource> source,
        Expression<Func<TSource, bool>> predicate = null)
    {
        ArgumentNullException.ThrowIfNull(source);

        if (IsLinqToDb(source))
            return predicate == null ? AsyncExtensions.FirstOrDefaultAsync(source) : AsyncExtensions.FirstOrDefaultAsync(source, predicate);

        return Task.FromResult(predicate == null ? source.FirstOrDefault() : source.FirstOrDefault(predicate));
    }

    public static Task<bool> AnyAsync<TSource>(this IQueryable<TSource> source,
        Expression<Func<TSource, bool>> predicate = null)
    {
        ArgumentNullException.ThrowIfNull(source);

        if (IsLinqToDb(source))
            return predicate == null ? AsyncExtensions.AnyAsync(source) : AsyncExtensions.AnyAsync(source, predicate);

        return Task.FromResult(predicate == null ? source.Any() : source.Any(predicate));
    }

    public static Task<int> CountAsync<TSource>(this IQueryable<TSource> source,
        Expression<Func<TSource, bool>> predicate = null)
    {
        ArgumentNullException.ThrowIfNull(source);

        if (IsLinqToDb(source))
            return predicate == null ? AsyncExtensions.CountAsync(source) : AsyncExtensions.CountAsync(source, predicate);

        return Task.FromResult(predicate == null ? source.Count() : source.Count(predicate));
    }

    private static bool IsLinqToDb<TSource>(IQueryable<TSource> source) => source.Provider is IQueryProviderAsync;
}

// Stand-in for nopCommerce's Nop.Core: the paged list the plugin uses.
namespace Nop.Core;

/// <summary>
/// One page of a larger result, with the size of the whole result.
/// </summary>
public interface IPagedList<T> : IList<T>
{
    int PageIndex { get; }

    int PageSize { get; }

    int TotalCount { get; }

    int TotalPages { get; }

    bool HasPreviousPage { get; }

    bool HasNextPage { get; }
}

/// <summary>
/// A list holding the items of one page.
/// </summary>
public class PagedList<T> : List<T>, IPagedList<T>
{
    /// <param name="pageItems">The items of this page (already skipped and taken).</param>
    /// <param name="pageIndex">Zero-based page index.</param>
    /// <param name="pageSize">Page size; values below 1 count as 1.</param>
    /// <param name="totalCount">Number of items in the whole result.</param>
    public PagedList(IEnumerable<T> pageItems, int pageIndex, int pageSize, int totalCount)
        : base(pageItems ?? Enumerable.Empty<T>())
    {
        PageIndex = Math.Max(pageIndex, 0);
        PageSize = Math.Max(pageSize, 1);
        TotalCount = Math.Max(totalCount, 0);
        TotalPages = TotalCount / PageSize + (TotalCount % PageSize > 0 ? 1 : 0);
    }

    public int PageIndex { get; }

    public int PageSize { get; }

    public int TotalCount { get; }

    public int TotalPages { get; }

    public bool HasPreviousPage => PageIndex > 0;

    public bool HasNextPage => PageIndex + 1 < TotalPages;
}

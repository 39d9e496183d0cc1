// Stand-in for nopCommerce's Nop.Web.Framework: the base records of the admin models.
namespace Nop.Web.Framework.Models;

/// <summary>
/// Base record of models.
/// </summary>
public record BaseNopModel;

/// <summary>
/// Base record of the models of an entity.
/// </summary>
public record BaseNopEntityModel : BaseNopModel
{
    public int Id { get; set; }
}

/// <summary>
/// Base record of the grid search models; Draw, Start and Length are posted by the grid.
/// </summary>
public record BaseSearchModel : BaseNopModel
{
    private const int DEFAULT_PAGE_SIZE = 15;
    private const string DEFAULT_AVAILABLE_PAGE_SIZES = "15, 50, 100";

    /// <summary>
    /// Gets or sets the grid's request counter, echoed in the answer.
    /// </summary>
    public string Draw { get; set; }

    /// <summary>
    /// Gets or sets the index of the first row requested.
    /// </summary>
    public int Start { get; set; }

    /// <summary>
    /// Gets or sets the number of rows requested.
    /// </summary>
    public int Length { get; set; }

    /// <summary>
    /// Gets the one-based page requested.
    /// </summary>
    public int Page => Start / PageSize + 1;

    /// <summary>
    /// Gets the page size: the requested length, or the default one.
    /// </summary>
    public int PageSize => Length > 0 ? Length : DEFAULT_PAGE_SIZE;

    /// <summary>
    /// Gets or sets the comma-separated page sizes the grid offers.
    /// </summary>
    public string AvailablePageSizes { get; set; }

    /// <summary>
    /// Sets the grid's default page size and the page sizes it offers.
    /// </summary>
    public void SetGridPageSize()
    {
        if (Length <= 0)
            Length = DEFAULT_PAGE_SIZE;

        AvailablePageSizes = DEFAULT_AVAILABLE_PAGE_SIZES;
    }
}

/// <summary>
/// Base record of the grid list models (the answer to a grid request).
/// </summary>
public record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
{
    /// <summary>
    /// Gets or sets the rows of the page.
    /// </summary>
    public IEnumerable<T> Data { get; set; }

    /// <summary>
    /// Gets or sets the grid's request counter (from the search model).
    /// </summary>
    public string Draw { get; set; }

    public int RecordsFiltered { get; set; }

    public int RecordsTotal { get; set; }
}

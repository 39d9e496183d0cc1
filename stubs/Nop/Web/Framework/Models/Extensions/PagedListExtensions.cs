// Stand-in for nopCommerce's Nop.Web.Framework: fills a grid list model from a paged list.
using Nop.Core;

namespace Nop.Web.Framework.Models.Extensions;

public static class PagedListExtensions
{
    /// <summary>
    /// Fills the list model: the rows from <paramref name="dataFillFunction"/>, the totals from the
    /// paged list and the request counter from the search model.
    /// </summary>
    public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
        BaseSearchModel searchModel, IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
        where TListModel : BasePagedListModel<TModel>
        where TModel : BaseNopModel
    {
        ArgumentNullException.ThrowIfNull(listModel);
        ArgumentNullException.ThrowIfNull(dataFillFunction);

        var data = new List<TModel>();
        await foreach (var model in dataFillFunction())
            data.Add(model);

        listModel.Data = data;
        listModel.Draw = searchModel?.Draw;
        listModel.RecordsTotal = objectList?.TotalCount ?? 0;
        listModel.RecordsFiltered = listModel.RecordsTotal;

        return listModel;
    }
}

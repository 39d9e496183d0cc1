// Stand-in for nopCommerce's Nop.Core: the web helper, answering with the store's URL.
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;

namespace Nop.Core;

public class WebHelper : IWebHelper
{
    private readonly NopStandInOptions _options;
    private readonly IRepository<Store> _storeRepository;

    public WebHelper(NopStandInOptions options, IRepository<Store> storeRepository)
    {
        _options = options;
        _storeRepository = storeRepository;
    }

    /// <summary>
    /// Gets the first store's URL, or the configured store URL before a store exists, ending with a slash.
    /// </summary>
    public string GetStoreLocation(bool? useSsl = null)
    {
        var url = _storeRepository.Table.OrderBy(store => store.Id).Select(store => store.Url).FirstOrDefault();
        if (string.IsNullOrWhiteSpace(url))
            url = _options.StoreUrl ?? string.Empty;

        return url.EndsWith('/') ? url : url + "/";
    }
}

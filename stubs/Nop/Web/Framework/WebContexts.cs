// Stand-in for nopCommerce's Nop.Web.Framework: the store and work contexts of the single administrator.
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Localization;

namespace Nop.Web.Framework;

/// <summary>
/// The current store is the first store; the admin's store scope is "all stores" (0) while there is
/// only one store, else the current store.
/// </summary>
public class WebStoreContext : IStoreContext
{
    private readonly IRepository<Store> _storeRepository;

    public WebStoreContext(IRepository<Store> storeRepository)
    {
        _storeRepository = storeRepository;
    }

    public Task<Store> GetCurrentStoreAsync()
    {
        return _storeRepository.Table.OrderBy(store => store.Id).FirstOrDefaultAsync();
    }

    public async Task<int> GetActiveStoreScopeConfigurationAsync()
    {
        if (await _storeRepository.Table.CountAsync() <= 1)
            return 0;

        return (await GetCurrentStoreAsync())?.Id ?? 0;
    }
}

/// <summary>
/// The working language is the first published language.
/// </summary>
public class WebWorkContext : IWorkContext
{
    private readonly ILanguageService _languageService;

    public WebWorkContext(ILanguageService languageService)
    {
        _languageService = languageService;
    }

    public async Task<Language> GetWorkingLanguageAsync()
    {
        return (await _languageService.GetAllLanguagesAsync()).FirstOrDefault();
    }
}

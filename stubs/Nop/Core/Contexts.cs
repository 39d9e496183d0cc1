// Stand-in for nopCommerce's Nop.Core: the store, work and web contexts of the current request.
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core;

/// <summary>
/// The store of the current request and the store scope chosen in the admin area.
/// </summary>
public interface IStoreContext
{
    Task<Store> GetCurrentStoreAsync();

    /// <summary>
    /// Gets the store id the admin is configuring; 0 means the settings shared by all stores.
    /// </summary>
    Task<int> GetActiveStoreScopeConfigurationAsync();
}

/// <summary>
/// Web helpers.
/// </summary>
public interface IWebHelper
{
    /// <summary>
    /// Gets the store base URL, ending with a slash.
    /// </summary>
    string GetStoreLocation(bool? useSsl = null);
}

/// <summary>
/// The context of the current user.
/// </summary>
public interface IWorkContext
{
    Task<Language> GetWorkingLanguageAsync();
}

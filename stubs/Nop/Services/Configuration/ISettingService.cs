// Stand-in for nopCommerce's Nop.Services: the setting service interface.
using System.Linq.Expressions;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;

namespace Nop.Services.Configuration;

/// <summary>
/// Loads and stores settings classes, one stored value per property and store (0 = all stores).
/// </summary>
public interface ISettingService
{
    /// <summary>
    /// Loads a settings class; properties with no stored value keep their defaults. Values stored
    /// for <paramref name="storeId"/> override the values shared by all stores.
    /// </summary>
    Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();

    /// <summary>
    /// Saves every property of a settings class.
    /// </summary>
    Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();

    /// <summary>
    /// Saves one property of a settings class.
    /// </summary>
    Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0,
        bool clearCache = true) where T : ISettings, new();

    /// <summary>
    /// Saves one property for the store when <paramref name="overrideForStore"/> is true or the
    /// store is 0; otherwise deletes the store's own value so that the shared one applies.
    /// </summary>
    Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
        bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();

    /// <summary>
    /// Gets whether a value is stored for the property and store.
    /// </summary>
    Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
        where T : ISettings, new();

    Task<IList<Setting>> GetAllSettingsAsync();

    Task DeleteSettingsAsync(IList<Setting> settings);

    Task ClearCacheAsync();
}

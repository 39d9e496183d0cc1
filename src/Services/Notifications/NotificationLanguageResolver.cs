using Nop.Core.Domain.Localization;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

/// <summary>
/// Resolves the single language used for owner-facing notifications
/// </summary>
public class NotificationLanguageResolver : INotificationLanguageResolver
{
    #region Fields

    private readonly ILanguageService _languageService;
    private readonly ISettingService _settingService;
    private readonly IStoreService _storeService;

    #endregion

    #region Ctor

    public NotificationLanguageResolver(ILanguageService languageService,
        ISettingService settingService,
        IStoreService storeService)
    {
        _languageService = languageService;
        _settingService = settingService;
        _storeService = storeService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get the owner notification language id
    /// </summary>
    /// <param name="storeId">Store id</param>
    /// <returns>A task with the language id</returns>
    public async Task<int> GetOwnerLanguageIdAsync(int storeId)
    {
        // Settings are loaded for this store id, so each store can set its own notification
        // language.
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);

        // 1. The configured notification language, if it is still published
        if (settings.NotificationLanguageId > 0)
        {
            var configured = await _languageService.GetLanguageByIdAsync(settings.NotificationLanguageId);
            // A configured language that has since been unpublished or deleted is skipped, so the
            // owner never gets text in a hidden language.
            if (configured is { Published: true })
                return configured.Id;
        }

        // 2. The store's default language, if published
        var store = await _storeService.GetStoreByIdAsync(storeId);
        // A missing store or a zero default language id falls through to the first published
        // language.
        if (store is { DefaultLanguageId: > 0 })
        {
            var defaultLanguage = await _languageService.GetLanguageByIdAsync(store.DefaultLanguageId);
            if (defaultLanguage is { Published: true })
                return defaultLanguage.Id;
        }

        // 3. The first published language available for the store
        var firstLanguage = (await _languageService.GetAllLanguagesAsync(storeId: storeId)).FirstOrDefault();

        // Zero means no language could be resolved; resource lookups then run with language id 0.
        return firstLanguage?.Id ?? 0;
    }

    #endregion
}

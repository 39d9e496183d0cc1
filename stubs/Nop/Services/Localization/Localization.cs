// Stand-in for nopCommerce's Nop.Services: the localization and language service interfaces.
using Nop.Core.Domain.Localization;

namespace Nop.Services.Localization;

public interface ILocalizationService
{
    /// <summary>
    /// Gets a resource value in the current language.
    /// </summary>
    Task<string> GetResourceAsync(string resourceKey);

    /// <summary>
    /// Gets a resource value in the given language.
    /// </summary>
    /// <param name="defaultValue">Value returned when the resource is not found (unless <paramref name="returnEmptyIfNotFound"/>).</param>
    Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "",
        bool returnEmptyIfNotFound = false);

    /// <summary>
    /// Gets the localized name of an enum value.
    /// </summary>
    Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct;

    /// <summary>
    /// Adds or updates resources (name, value) for the given language, or for every language when null.
    /// </summary>
    Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);

    /// <summary>
    /// Deletes a resource in every language.
    /// </summary>
    Task DeleteLocaleResourceAsync(string resourceName);
}

public interface ILanguageService
{
    Task<Language> GetLanguageByIdAsync(int languageId);

    /// <param name="showHidden">True to include unpublished languages.</param>
    /// <param name="storeId">Store to restrict the languages to; 0 for all.</param>
    Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0);

    /// <inheritdoc cref="GetAllLanguagesAsync"/>
    IList<Language> GetAllLanguages(bool showHidden = false, int storeId = 0);
}

// Stand-in for nopCommerce's Nop.Services: the language and localization services, on the Language and LocaleStringResource tables.
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Data;

namespace Nop.Services.Localization;

/// <summary>
/// Languages in display order. Languages are not mapped to stores, so the store argument is ignored.
/// </summary>
public class LanguageService : ILanguageService
{
    private readonly IRepository<Language> _languageRepository;

    public LanguageService(IRepository<Language> languageRepository)
    {
        _languageRepository = languageRepository;
    }

    public Task<Language> GetLanguageByIdAsync(int languageId)
    {
        return _languageRepository.GetByIdAsync(languageId);
    }

    public async Task<IList<Language>> GetAllLanguagesAsync(bool showHidden = false, int storeId = 0)
    {
        return await Query(showHidden).ToListAsync();
    }

    public IList<Language> GetAllLanguages(bool showHidden = false, int storeId = 0)
    {
        return Query(showHidden).ToList();
    }

    private IQueryable<Language> Query(bool showHidden)
    {
        return _languageRepository.Table
            .Where(language => showHidden || language.Published)
            .OrderBy(language => language.DisplayOrder)
            .ThenBy(language => language.Id);
    }
}

/// <summary>
/// Locale resources per language; resource names compare case-insensitively.
/// </summary>
public class LocalizationService : ILocalizationService
{
    private readonly SqliteNopDataProvider _dataProvider;
    private readonly ILanguageService _languageService;
    private readonly IRepository<LocaleStringResource> _resourceRepository;
    private readonly IWorkContext _workContext;

    public LocalizationService(SqliteNopDataProvider dataProvider, ILanguageService languageService,
        IRepository<LocaleStringResource> resourceRepository, IWorkContext workContext)
    {
        _dataProvider = dataProvider;
        _languageService = languageService;
        _resourceRepository = resourceRepository;
        _workContext = workContext;
    }

    public async Task<string> GetResourceAsync(string resourceKey)
    {
        var language = await _workContext.GetWorkingLanguageAsync();

        return await GetResourceAsync(resourceKey, language?.Id ?? 0);
    }

    /// <returns>The stored value; when there is none, <paramref name="defaultValue"/> if given, else an
    /// empty string if <paramref name="returnEmptyIfNotFound"/>, else the key.</returns>
    public async Task<string> GetResourceAsync(string resourceKey, int languageId, bool logIfNotFound = true, string defaultValue = "",
        bool returnEmptyIfNotFound = false)
    {
        var name = (resourceKey ?? string.Empty).Trim().ToLowerInvariant();
        var value = await _resourceRepository.Table
            .Where(resource => resource.LanguageId == languageId && resource.ResourceName.ToLower() == name)
            .Select(resource => resource.ResourceValue)
            .FirstOrDefaultAsync();

        if (value != null)
            return value;

        // logIfNotFound is ignored, so a missing resource is never logged, unlike nopCommerce,
        // which writes a warning when the flag is set.
        if (!string.IsNullOrEmpty(defaultValue))
            return defaultValue;

        return returnEmptyIfNotFound ? string.Empty : resourceKey;
    }

    /// <summary>
    /// Gets the resource "Enums.{enum type full name}.{value name}", or the value's name.
    /// </summary>
    public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct
    {
        languageId ??= (await _workContext.GetWorkingLanguageAsync())?.Id ?? 0;
        var value = await GetResourceAsync($"Enums.{typeof(TEnum).FullName}.{enumValue}", languageId.Value, false, returnEmptyIfNotFound: true);

        // The raw enum name is returned as it stands, unlike nopCommerce, which splits it into
        // separate words. A TEnum that is not an enum is not rejected here, while nopCommerce
        // throws an ArgumentException.
        return string.IsNullOrEmpty(value) ? enumValue.ToString() : value;
    }

    public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
    {
        ArgumentNullException.ThrowIfNull(resources);

        var languageIds = languageId.HasValue
            ? [languageId.Value]
            : (await _languageService.GetAllLanguagesAsync(showHidden: true)).Select(language => language.Id).ToList();

        var existing = (await _resourceRepository.Table.Where(resource => languageIds.Contains(resource.LanguageId)).ToListAsync())
            .GroupBy(resource => (resource.LanguageId, resource.ResourceName.ToLowerInvariant()))
            .ToDictionary(group => group.Key, group => group.First());

        var inserted = new List<LocaleStringResource>();
        var updated = new List<LocaleStringResource>();
        foreach (var id in languageIds)
        {
            foreach (var (name, value) in resources)
            {
                if (!existing.TryGetValue((id, name.ToLowerInvariant()), out var resource))
                    inserted.Add(new LocaleStringResource { LanguageId = id, ResourceName = name, ResourceValue = value });
                else if (resource.ResourceValue != value)
                {
                    resource.ResourceValue = value;
                    updated.Add(resource);
                }
            }
        }

        await _dataProvider.InsertEntitiesAsync(inserted);
        await _dataProvider.UpdateEntitiesAsync(updated);
    }

    public Task DeleteLocaleResourceAsync(string resourceName)
    {
        var name = (resourceName ?? string.Empty).Trim().ToLowerInvariant();

        return _resourceRepository.DeleteAsync(resource => resource.ResourceName.ToLower() == name);
    }
}

/*
 * Writes the texts for four license-page resource names into every language in the database,
 * replacing any existing row with the same name and language. A language whose culture starts with
 * "es", or whose SEO code is "es" or "mx", gets the Spanish text. Every other language gets the
 * English text.
 */
using FluentMigrator;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Data.Migrations;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Migrations;

/// <summary>
/// Locale strings for the License activated page.
/// Custom Up(): idempotent — it deletes any pre-existing value for each resource/language pair
/// before inserting, so it is safe in every rebuild scenario.
/// </summary>
[NopMigration("2026/06/24 12:00:00", "Nop.Plugin.Misc.InstagramAutomation license activated locales", MigrationProcessType.Update)]
public class Migration_0002_LicenseActivatedLocales : Migration
{
    /// <summary>
    /// Provider supplied through the constructor. Up uses it for direct table reads, deletes and
    /// inserts instead of migration expressions.
    /// </summary>
    private readonly INopDataProvider _dataProvider;

    public Migration_0002_LicenseActivatedLocales(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public override void Up()
    {
        // Each resource name maps to a pair of Spanish and English text.
        var resourceTexts = new Dictionary<string, (string es, string en)>
        {
            ["Plugins.Misc.InstagramAutomation.License.Activated.Title"] = ("Licencia activada correctamente", "License activated successfully"),
            ["Plugins.Misc.InstagramAutomation.License.Activated.Subtitle"] = ("Tu producto está activado para este dominio.", "Your product is activated for this domain."),
            ["Plugins.Misc.InstagramAutomation.License.Activated.DomainLabel"] = ("Dominio", "Domain"),
            ["Plugins.Misc.InstagramAutomation.License.ChangeLicense"] = ("Cambiar licencia", "Change license")
        };

        var languages = _dataProvider.GetTable<Language>().ToList();
        var resources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
            foreach (var (resourceName, text) in resourceTexts)
            {
                // A null culture or SEO code is treated as empty and so never matches. For
                // example, culture "es-MX" starts with "es" and gets Spanish, while culture
                // "en-US" with SEO code "en" gets English.
                var isSpanish = (language.LanguageCulture ?? string.Empty).StartsWith("es", StringComparison.OrdinalIgnoreCase)
                    || (language.UniqueSeoCode ?? string.Empty).Equals("mx", StringComparison.OrdinalIgnoreCase)
                    || (language.UniqueSeoCode ?? string.Empty).Equals("es", StringComparison.OrdinalIgnoreCase);
                var value = isSpanish ? text.es : text.en;

                // The name match ignores case, and the first matching row for this language is
                // deleted before the insert.
                var localeResource = resources.FirstOrDefault(x => x.ResourceName.ToLower() == resourceName.ToLower() && x.LanguageId == language.Id);
                if (localeResource is not null)
                    _dataProvider.DeleteEntity(localeResource);

                // Because the insert comes after the delete, running Up again replaces the row
                // from the last run instead of adding a second one.
                _dataProvider.InsertEntity(new LocaleStringResource
                {
                    ResourceName = resourceName,
                    ResourceValue = value,
                    LanguageId = language.Id
                });
            }
    }

    public override void Down()
    {
        // No down — resources stay until the plugin is uninstalled
    }
}

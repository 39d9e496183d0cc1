/*
 * Writes the keyword inspector texts into nopCommerce's locale resources for every installed
 * language, choosing the Spanish or English text per language. Any row that already holds the same
 * name is replaced. The migration is marked as an update migration, and its Down does nothing.
 */
using FluentMigrator;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Localization;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Migrations;

/// <summary>
/// Keyword Designer wizard locale resources.
/// </summary>
[NopMigration("2026/07/09 13:00:00", "Nop.Plugin.Misc.InstagramAutomation keyword wizard locales", MigrationProcessType.Update)]
public class Migration_0016_KeywordWizardLocales : Migration
{
    private readonly INopDataProvider _dataProvider;

    public Migration_0016_KeywordWizardLocales(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    /// <summary>
    /// Left empty, so rolling back keeps the seeded rows.
    /// </summary>
    public override void Down()
    {
    }

    public override void Up()
    {
        var languages = _dataProvider.GetTable<Language>().ToList();
        var allResources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
        {
            // A null culture or SEO code becomes empty, which fails every test below and selects
            // English.
            var culture = language.LanguageCulture ?? string.Empty;
            var seo = language.UniqueSeoCode ?? string.Empty;
            // Any culture starting with "es" counts as Spanish, so "es-AR" also gets the EsMx
            // text. A language whose SEO code is "mx" or "es" does too, whatever its culture.
            var isSpanish = culture.StartsWith("es", StringComparison.OrdinalIgnoreCase)
                || seo.Equals("mx", StringComparison.OrdinalIgnoreCase)
                || seo.Equals("es", StringComparison.OrdinalIgnoreCase);

            foreach (var pair in Localization.InstagramKeywordInspectorLocaleResources.Resources)
            {
                var resourceName = pair.Key;
                var value = isSpanish ? pair.Value.EsMx : pair.Value.EnUs;
                // Both sides are lowercased, so a stored row that differs only in case is still
                // found. Each lookup is a separate query per resource and language.
                var existing = allResources.FirstOrDefault(x =>
                    x.ResourceName.ToLower() == resourceName.ToLower() && x.LanguageId == language.Id);
                // Deleting and then inserting makes a rerun overwrite the value instead of adding
                // a duplicate row.
                if (existing != null)
                    _dataProvider.DeleteEntity(existing);

                _dataProvider.InsertEntity(new LocaleStringResource
                {
                    ResourceName = resourceName,
                    ResourceValue = value,
                    LanguageId = language.Id
                });
            }
        }
    }
}

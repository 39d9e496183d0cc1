/*
 * Seeds two designer titles, plus two resource names whose texts come from the keyword wizard and
 * template mode catalogs, into every language. Existing rows of the same name are replaced.
 */
using FluentMigrator;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Data.Migrations;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Migrations;

[NopMigration("2026/07/10 12:00:00", "Nop.Plugin.Misc.InstagramAutomation keyword designer polish locales", MigrationProcessType.Update)]
public class Migration_0018_KeywordPolishLocales : Migration
{
    private readonly INopDataProvider _dataProvider;

    public Migration_0018_KeywordPolishLocales(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public override void Down()
    {
    }

    public override void Up()
    {
        // Copies the static title table, so the additions below never alter the shared dictionary
        // between runs.
        var byName = new Dictionary<string, (string EnUs, string EsMx)>(_titleResources);
        foreach (var name in _catalogResourceNames)
        {
            // The keyword wizard catalog is checked first and wins. The second catalog is
            // consulted only when the first lacks the name, and a name found in neither is
            // skipped.
            if (InstagramKeywordWizardLocaleResources.Resources.TryGetValue(name, out var texts)
                || InstagramFlowTemplateModeAndCategoryLocaleResources.Resources.TryGetValue(name, out texts))
                byName[name] = texts;
        }

        var languages = _dataProvider.GetTable<Language>().ToList();
        var allResources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
        {
            var culture = language.LanguageCulture ?? string.Empty;
            var seo = language.UniqueSeoCode ?? string.Empty;
            // A language counts as Spanish by a culture prefix of "es" or an SEO code of "mx" or
            // "es"; null values are treated as empty.
            var isSpanish = culture.StartsWith("es", StringComparison.OrdinalIgnoreCase)
                || seo.Equals("mx", StringComparison.OrdinalIgnoreCase)
                || seo.Equals("es", StringComparison.OrdinalIgnoreCase);

            foreach (var pair in byName)
            {
                var resourceName = pair.Key;
                var value = isSpanish ? pair.Value.EsMx : pair.Value.EnUs;
                // Matches are case-insensitive within each language. A found row is deleted and a
                // fresh one inserted, so reruns overwrite instead of duplicating.
                var existing = allResources.FirstOrDefault(x =>
                    x.ResourceName.ToLower() == resourceName.ToLower() && x.LanguageId == language.Id);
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

    /// <summary>
    /// Names whose texts live in other catalogs; at most these two are added to the seed set.
    /// </summary>
    private static readonly string[] _catalogResourceNames =
    [
        "Plugins.Misc.InstagramAutomation.Keyword.Wizard.Sample.Reply",
        "Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Filter.MineEmpty"
    ];

    /// <summary>
    /// Texts defined here directly. When both catalog names are found, four resources are written
    /// per language.
    /// </summary>
    private static readonly Dictionary<string, (string EnUs, string EsMx)> _titleResources = new()
    {
        ["Plugins.Misc.InstagramAutomation.Keyword.Designer.Title"] =
            ("Keyword designer", "Diseñador de palabra clave"),
        ["Plugins.Misc.InstagramAutomation.FlowTemplate.Designer.Title"] =
            ("Template designer", "Diseñador de plantilla")
    };
}

/*
 * Adds the ResponseModeId and BusinessCategoryId columns to the InstagramFlowTemplate table, then
 * seeds the template gallery texts for every language. Each column is added only when missing. The
 * table step is skipped when the table doesn't exist, so the migration runs cleanly on both new
 * and upgraded databases. The locale step always runs and replaces rows of the same name.
 */
using FluentMigrator;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Localization;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Migrations;

/// <summary>
/// Template mode (defensive/reply) and business category on flow templates.
/// </summary>
[NopMigration("2026/07/10 09:00:00", "Nop.Plugin.Misc.InstagramAutomation template mode/category schema and locales", MigrationProcessType.NoMatter)]
public class Migration_0017_TemplateModeAndCategory : Migration
{
    private readonly INopDataProvider _dataProvider;

    public Migration_0017_TemplateModeAndCategory(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    /// <summary>
    /// Empty, so a rollback leaves the columns and texts in place.
    /// </summary>
    public override void Down()
    {
    }

    public override void Up()
    {
        // The table name is resolved through NameCompatibilityManager rather than taken from the
        // class name, so any configured table-name mapping is honored.
        var table = NameCompatibilityManager.GetTableName(typeof(InstagramFlowTemplate));
        if (Schema.Table(table).Exists())
        {
            if (!Schema.Table(table).Column(nameof(InstagramFlowTemplate.ResponseModeId)).Exists())
            {
                // NotNullable with a default of 3 lets the column be added to a table that already
                // has rows. Existing templates get 3, matching the entity builder.
                Alter.Table(table)
                    .AddColumn(nameof(InstagramFlowTemplate.ResponseModeId))
                    .AsInt32().NotNullable().WithDefaultValue(3);
            }

            if (!Schema.Table(table).Column(nameof(InstagramFlowTemplate.BusinessCategoryId)).Exists())
            {
                // Same pattern as above; existing templates get category 0.
                Alter.Table(table)
                    .AddColumn(nameof(InstagramFlowTemplate.BusinessCategoryId))
                    .AsInt32().NotNullable().WithDefaultValue(0);
            }
        }

        // Runs outside the exists check, so texts are seeded even when the table is absent.
        SeedLocaleResources();
    }

    private void SeedLocaleResources()
    {
        var languages = _dataProvider.GetTable<Language>().ToList();
        var allResources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
        {
            var culture = language.LanguageCulture ?? string.Empty;
            var seo = language.UniqueSeoCode ?? string.Empty;
            // A culture such as "es-MX", or an SEO code of "mx" or "es", picks EsMx; anything
            // else, including null values, picks EnUs.
            var isSpanish = culture.StartsWith("es", StringComparison.OrdinalIgnoreCase)
                || seo.Equals("mx", StringComparison.OrdinalIgnoreCase)
                || seo.Equals("es", StringComparison.OrdinalIgnoreCase);

            foreach (var pair in Localization.InstagramTemplateGalleryLocaleResources.Resources)
            {
                var resourceName = pair.Key;
                var value = isSpanish ? pair.Value.EsMx : pair.Value.EnUs;
                // Matching is case-insensitive and limited to this language, and a found row is
                // deleted before the insert, so reruns don't duplicate.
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
}

/*
 * Brings the plugin's database up to date in two kinds of steps. Schema migrations create the flow
 * button and re-ask phrase tables with StoreId indexes, and add missing columns to the pending
 * reply, conversation and keyword tables. Locale migrations write English or Spanish resource
 * strings for every installed language. Each schema step checks that the table exists and that the
 * column or index is absent, so applying it to a database that already has the change does
 * nothing. Each locale step sorts every language into Spanish or English, deletes any resource
 * with the same name for that language, and then inserts the chosen text.
 */
using System.Collections.Generic;
using System.Linq;
using FluentMigrator;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Migrations;

/// <summary>
/// Creates the two library tables if they are missing. If a table already exists, it only adds that
/// table's StoreId index when the index is absent.
/// </summary>
[NopMigration("2026/06/25 15:00:00", "Nop.Plugin.Misc.InstagramAutomation flow library schema", MigrationProcessType.NoMatter)]
public class Migration_0006_LibrarySchema : Migration
{
    /// <summary>
    /// The index names are checked for existence and also used to create the indexes. They must
    /// match exactly, or a second run would try to create a duplicate index.
    /// </summary>
    private const string ButtonStoreIndexName = "IX_LS_IG_FlowButton_Store";
    private const string PhraseStoreIndexName = "IX_LS_IG_ReaskPhrase_Store";

    /// <summary>
    /// Each table takes one of three paths. If the table is missing, it is created with its index.
    /// If the table exists without the index, only the index is added. If both exist, nothing
    /// happens.
    /// </summary>
    public override void Up()
    {
        // Resolves the physical table name from the entity type through the compatibility name
        // mapping. The existence checks and the index therefore target the same name that the
        // table mapping produces.
        var buttonTableName = NameCompatibilityManager.GetTableName(typeof(InstagramFlowButton));
        if (!Schema.Table(buttonTableName).Exists())
        {
            // Builds the table from the entity's mapping. The index is created right after it,
            // because a new table never has it yet.
            Create.TableFor<InstagramFlowButton>();
            CreateStoreIndex(buttonTableName, ButtonStoreIndexName, nameof(InstagramFlowButton.StoreId));
        }
        else if (!Schema.Table(buttonTableName).Index(ButtonStoreIndexName).Exists())
        {
            // Covers a table that was created before the index existed. Only the missing index is
            // added, and the existing rows are left as they are.
            CreateStoreIndex(buttonTableName, ButtonStoreIndexName, nameof(InstagramFlowButton.StoreId));
        }

        // Same three-way check as above, applied to the re-ask phrase table and its own index
        // name.
        var phraseTableName = NameCompatibilityManager.GetTableName(typeof(InstagramFlowReaskPhrase));
        if (!Schema.Table(phraseTableName).Exists())
        {
            Create.TableFor<InstagramFlowReaskPhrase>();
            CreateStoreIndex(phraseTableName, PhraseStoreIndexName, nameof(InstagramFlowReaskPhrase.StoreId));
        }
        else if (!Schema.Table(phraseTableName).Index(PhraseStoreIndexName).Exists())
        {
            CreateStoreIndex(phraseTableName, PhraseStoreIndexName, nameof(InstagramFlowReaskPhrase.StoreId));
        }
    }

    public override void Down()
    {
    }

    /// <summary>
    /// Adds a single-column, ascending, non-clustered index. Both library tables use it on their
    /// StoreId column.
    /// </summary>
    private void CreateStoreIndex(string tableName, string indexName, string columnName)
    {
        Create.Index(indexName)
            .OnTable(tableName)
            .OnColumn(columnName).Ascending()
            .WithOptions().NonClustered();
    }
}

/// <summary>
/// Rewrites the flow library and re-ask locale strings for every language, using the shared
/// resource table InstagramLibraryLocaleResources.
/// </summary>
[NopMigration("2026/06/25 15:30:00", "Nop.Plugin.Misc.InstagramAutomation flow library and re-ask locales", MigrationProcessType.Update)]
public class Migration_0007_LibraryAndReaskLocales : Migration
{
    /// <summary>
    /// Gives direct table access to languages and locale resources, so rows are read, deleted and
    /// inserted without a localization service.
    /// </summary>
    private readonly INopDataProvider _dataProvider;

    public Migration_0007_LibraryAndReaskLocales(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public override void Down()
    {
    }

    /// <summary>
    /// For each language, the code picks Spanish or English once and then upserts every resource by
    /// deleting and reinserting it. A value that was edited earlier under the same name is
    /// overwritten by the shipped text.
    /// </summary>
    public override void Up()
    {
        // The languages are read into a list once, so the loop walks a fixed set while resource
        // rows are being deleted and inserted.
        var languages = _dataProvider.GetTable<Language>().ToList();
        // This stays a query rather than a list. Each FirstOrDefault below therefore sees the
        // table as it is at that moment, including rows inserted earlier in this run.
        var existingResources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
        {
            // A null culture or SEO code becomes an empty string, so the checks below return false
            // instead of failing. That language falls back to English.
            var culture = language.LanguageCulture ?? string.Empty;
            var seo = language.UniqueSeoCode ?? string.Empty;
            // A language counts as Spanish if its culture starts with "es" or its SEO code is "mx"
            // or "es". For example, culture "es-AR" with code "ar" gets Spanish, while "en-US"
            // with code "en" gets English.
            var spanish = culture.StartsWith("es", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("mx", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("es", System.StringComparison.OrdinalIgnoreCase);

            foreach (var (resourceName, texts) in InstagramLibraryLocaleResources.Resources)
            {
                var value = spanish ? texts.Es : texts.En;

                // Both names are lowercased, so a stored name that differs only in letter case is
                // still treated as the same resource for this language.
                var existing = existingResources
                    .FirstOrDefault(x => x.ResourceName.ToLower() == resourceName.ToLower()
                        && x.LanguageId == language.Id);
                // Removing the old row before inserting keeps one entry per name and language
                // after this pass. This holds when at most one such row existed beforehand.
                if (existing is not null)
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

/// <summary>
/// Adds the ConversationId column to pending replies. It does nothing if the table is missing or
/// the column is already there.
/// </summary>
[NopMigration("2026/06/26 10:00:00", "Nop.Plugin.Misc.InstagramAutomation pending reply conversation id", MigrationProcessType.Update)]
public class Migration_0008_PendingReplyConversationId : Migration
{
    public override void Up()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(InstagramPendingReply));
        // The early return makes the step repeatable. A missing table is skipped as well, because
        // there would be nothing to alter.
        if (!Schema.Table(tableName).Exists() || Schema.Table(tableName).Column(nameof(InstagramPendingReply.ConversationId)).Exists())
            return;

        // A non-nullable column added to a table that already has rows needs a default. Every
        // existing pending reply therefore gets ConversationId 0.
        Alter.Table(tableName)
            .AddColumn(nameof(InstagramPendingReply.ConversationId)).AsInt32().NotNullable().WithDefaultValue(0);
    }

    public override void Down()
    {
    }
}

/// <summary>
/// Adds a nullable FlowStartedOnUtc timestamp to conversations, under the same existence guards as
/// the ConversationId step.
/// </summary>
[NopMigration("2026/06/26 11:00:00", "Nop.Plugin.Misc.InstagramAutomation flow started cursor", MigrationProcessType.Update)]
public class Migration_0009_FlowStartedOnUtc : Migration
{
    public override void Up()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(SocialConversation));
        // Returns early when the conversation table is absent or already has the column, so a
        // repeated run changes nothing.
        if (!Schema.Table(tableName).Exists() || Schema.Table(tableName).Column(nameof(SocialConversation.FlowStartedOnUtc)).Exists())
            return;

        // Because the column is nullable, it needs no default, and existing conversations start
        // with NULL.
        Alter.Table(tableName)
            .AddColumn(nameof(SocialConversation.FlowStartedOnUtc)).AsDateTime2().Nullable();
    }

    public override void Down()
    {
    }
}

/// <summary>
/// Writes the trial-mode keyword limit texts in English or Spanish for every language, with the
/// same delete-then-insert loop used by the other locale steps.
/// </summary>
[NopMigration("2026/07/05 10:00:00", "Nop.Plugin.Misc.InstagramAutomation trial keyword cap locales", MigrationProcessType.Update)]
public class Migration_0010_TrialKeywordLocales : Migration
{
    /// <summary>
    /// Maps each resource name to its English and Spanish text. Some values hold composite format
    /// placeholders such as {0} and {1}, so any edited translation must keep the same placeholders
    /// in both languages.
    /// </summary>
    private static readonly Dictionary<string, (string en, string es)> _resources = new()
    {
        ["Plugins.Misc.InstagramAutomation.License.Trial.Banner.Text"] = (
            en: "Your trial includes 1 keyword with the full real functionality: public replies, DMs and guided flows are actually delivered to Instagram. Activate your license to create more.",
            es: "Tu prueba incluye 1 palabra clave con toda la funcionalidad real: las respuestas públicas, los DMs y los flujos guiados sí se entregan en Instagram. Activa tu licencia para crear más."),
        ["Plugins.Misc.InstagramAutomation.License.Trial.Banner.LiveAfterPurchase"] = (
            en: "Unlimited keywords and accounts after purchase.",
            es: "Palabras clave y cuentas ilimitadas tras la compra."),
        ["Plugins.Misc.InstagramAutomation.License.Trial.KeywordLimit"] = (
            en: "Trial mode: your trial includes {0} keyword and it is in use. Delete it to try a different one, or activate your license to create unlimited keywords.",
            es: "Modo de prueba: tu prueba incluye {0} palabra clave y ya está en uso. Elimínala para probar otra distinta, o activa tu licencia para crear palabras clave ilimitadas."),
        ["Plugins.Misc.InstagramAutomation.License.Trial.KeywordList.TryItForReal"] = (
            en: "Trial mode: create your keyword and try the whole flow for real — public replies, DMs and guided flows are actually delivered to Instagram.",
            es: "Modo de prueba: crea tu palabra clave y prueba el flujo completo de verdad — las respuestas públicas, los DMs y los flujos guiados sí se entregan en Instagram."),
        ["Plugins.Misc.InstagramAutomation.License.Trial.KeywordList.Usage"] = (
            en: "Trial: {0}/{1} keywords used.",
            es: "Prueba: {0}/{1} palabras clave usadas."),
        ["Plugins.Misc.InstagramAutomation.License.Trial.KeywordList.LimitReached"] = (
            en: "You can still edit, toggle or delete your keyword — everything keeps working for real. Activate your license to create more.",
            es: "Aún puedes editar, activar/desactivar o eliminar tu palabra clave — todo sigue funcionando de verdad. Activa tu licencia para crear más."),
        ["Plugins.Misc.InstagramAutomation.License.Trial.KeywordList.Activate"] = (
            en: "Activate license",
            es: "Activar licencia"),
        ["Plugins.Misc.InstagramAutomation.License.Trial.Modal.Title"] = (
            en: "Trial mode",
            es: "Modo de prueba"),
        ["Plugins.Misc.InstagramAutomation.License.Trial.Modal.Body"] = (
            en: "You already created your trial keyword, and everything about it works for real: public replies, DMs, guided flows and the approval queue. Activate your license to create unlimited keywords.",
            es: "Ya creaste la palabra clave de tu prueba, y todo en ella funciona de verdad: respuestas públicas, DMs, flujos guiados y la cola de aprobación. Activa tu licencia para crear palabras clave ilimitadas."),
        ["Plugins.Misc.InstagramAutomation.License.Trial.Modal.SwapHint"] = (
            en: "Want to try a different keyword? Delete the current one and create it again — the trial allows one at a time.",
            es: "¿Quieres probar otra palabra clave? Elimina la actual y créala de nuevo — la prueba permite una a la vez."),
        ["Plugins.Misc.InstagramAutomation.License.Trial.Modal.NoLicenseYet"] = (
            en: "Don't have a license yet? Get one here.",
            es: "¿Aún no tienes licencia? Consíguela aquí."),
        ["Plugins.Misc.InstagramAutomation.License.Trial.Modal.KeepTesting"] = (
            en: "Keep testing",
            es: "Seguir probando"),
    };

    private readonly INopDataProvider _dataProvider;

    public Migration_0010_TrialKeywordLocales(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public override void Down()
    {
    }

    /// <summary>
    /// Same per-language upsert as the library locales, but it reads the private tuple, whose item
    /// names are lowercase en and es.
    /// </summary>
    public override void Up()
    {
        var languages = _dataProvider.GetTable<Language>().ToList();
        var existingResources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
        {
            var culture = language.LanguageCulture ?? string.Empty;
            var seo = language.UniqueSeoCode ?? string.Empty;
            // Uses the same Spanish test as the other locale steps: a culture starting with "es",
            // or an SEO code of "mx" or "es".
            var spanish = culture.StartsWith("es", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("mx", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("es", System.StringComparison.OrdinalIgnoreCase);

            foreach (var (resourceName, texts) in _resources)
            {
                var value = spanish ? texts.es : texts.en;

                // A name that differs only in letter case is still matched, so the stored row is
                // replaced rather than duplicated.
                var existing = existingResources
                    .FirstOrDefault(x => x.ResourceName.ToLower() == resourceName.ToLower()
                        && x.LanguageId == language.Id);
                if (existing is not null)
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

/// <summary>
/// Rewrites the keyword designer strings from InstagramKeywordTriggerTestLocaleResources, using the
/// shared Spanish-or-English upsert for every language.
/// </summary>
[NopMigration("2026/07/06 10:00:00", "Nop.Plugin.Misc.InstagramAutomation keyword designer UX locales", MigrationProcessType.Update)]
public class Migration_0011_KeywordTriggerTestLocales : Migration
{
    private readonly INopDataProvider _dataProvider;

    public Migration_0011_KeywordTriggerTestLocales(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public override void Down()
    {
    }

    public override void Up()
    {
        var languages = _dataProvider.GetTable<Language>().ToList();
        var existingResources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
        {
            var culture = language.LanguageCulture ?? string.Empty;
            var seo = language.UniqueSeoCode ?? string.Empty;
            var spanish = culture.StartsWith("es", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("mx", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("es", System.StringComparison.OrdinalIgnoreCase);

            // Every resource in the table is written once per language. With three languages and
            // ten resources, for example, this runs thirty delete-or-insert rounds.
            foreach (var (resourceName, texts) in InstagramKeywordTriggerTestLocaleResources.Resources)
            {
                var value = spanish ? texts.Es : texts.En;

                var existing = existingResources
                    .FirstOrDefault(x => x.ResourceName.ToLower() == resourceName.ToLower()
                        && x.LanguageId == language.Id);
                if (existing is not null)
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

/// <summary>
/// Adds the KeywordVariants and IsExample columns to the keyword table. Each column is checked on
/// its own, so a database that has only one of them gets just the other.
/// </summary>
[NopMigration("2026/07/07 10:00:00", "Nop.Plugin.Misc.InstagramAutomation keyword trigger variants schema", MigrationProcessType.NoMatter)]
public class Migration_0012_KeywordVariantsSchema : Migration
{
    public override void Up()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(InstagramKeyword));
        // Without the keyword table there is nothing to alter, so both column additions are
        // skipped.
        if (!Schema.Table(tableName).Exists())
            return;

        // The length given as int.MaxValue asks FluentMigrator for the widest string type, and the
        // column is nullable, so existing keywords start with no variants.
        if (!Schema.Table(tableName).Column(nameof(InstagramKeyword.KeywordVariants)).Exists())
            Alter.Table(tableName)
                .AddColumn(nameof(InstagramKeyword.KeywordVariants)).AsString(int.MaxValue).Nullable();

        // A boolean that cannot be null needs a default for existing rows. Every keyword already
        // present is marked as not an example.
        if (!Schema.Table(tableName).Column(nameof(InstagramKeyword.IsExample)).Exists())
            Alter.Table(tableName)
                .AddColumn(nameof(InstagramKeyword.IsExample)).AsBoolean().NotNullable().WithDefaultValue(false);
    }

    public override void Down()
    {
    }
}

/// <summary>
/// Rewrites the phase 2 designer strings from InstagramKeywordVariantsAndRecipesLocaleResources,
/// using the same per-language delete-then-insert loop.
/// </summary>
[NopMigration("2026/07/07 11:00:00", "Nop.Plugin.Misc.InstagramAutomation keyword designer UX phase 2 locales", MigrationProcessType.Update)]
public class Migration_0013_KeywordVariantsAndRecipesLocales : Migration
{
    private readonly INopDataProvider _dataProvider;

    public Migration_0013_KeywordVariantsAndRecipesLocales(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public override void Down()
    {
    }

    public override void Up()
    {
        var languages = _dataProvider.GetTable<Language>().ToList();
        var existingResources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
        {
            var culture = language.LanguageCulture ?? string.Empty;
            var seo = language.UniqueSeoCode ?? string.Empty;
            var spanish = culture.StartsWith("es", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("mx", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("es", System.StringComparison.OrdinalIgnoreCase);

            // Each name is looked up again against the live table before it is inserted, so a name
            // repeated within the same run replaces its own earlier insert.
            foreach (var (resourceName, texts) in InstagramKeywordVariantsAndRecipesLocaleResources.Resources)
            {
                var value = spanish ? texts.Es : texts.En;

                var existing = existingResources
                    .FirstOrDefault(x => x.ResourceName.ToLower() == resourceName.ToLower()
                        && x.LanguageId == language.Id);
                if (existing is not null)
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

/// <summary>
/// Rewrites the flow editor palette strings from InstagramFlowEditorPaletteLocaleResources for
/// every language, choosing Spanish or English the same way as the other locale steps.
/// </summary>
[NopMigration("2026/07/07 12:00:00", "Nop.Plugin.Misc.InstagramAutomation keyword designer UX phase 3 locales", MigrationProcessType.Update)]
public class Migration_0014_FlowEditorPaletteLocales : Migration
{
    private readonly INopDataProvider _dataProvider;

    public Migration_0014_FlowEditorPaletteLocales(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public override void Down()
    {
    }

    public override void Up()
    {
        var languages = _dataProvider.GetTable<Language>().ToList();
        var existingResources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
        {
            var culture = language.LanguageCulture ?? string.Empty;
            var seo = language.UniqueSeoCode ?? string.Empty;
            var spanish = culture.StartsWith("es", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("mx", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("es", System.StringComparison.OrdinalIgnoreCase);

            // The Es or En item is chosen per language, and an existing row with the same name is
            // deleted before the new one is inserted.
            foreach (var (resourceName, texts) in InstagramFlowEditorPaletteLocaleResources.Resources)
            {
                var value = spanish ? texts.Es : texts.En;

                var existing = existingResources
                    .FirstOrDefault(x => x.ResourceName.ToLower() == resourceName.ToLower()
                        && x.LanguageId == language.Id);
                if (existing is not null)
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

/// <summary>
/// Upserts the keyword designer status strings for every language, then deletes the listed retired
/// keys for that same language.
/// </summary>
[NopMigration("2026/07/07 13:00:00", "Nop.Plugin.Misc.InstagramAutomation keyword actions cleanup locales", MigrationProcessType.Update)]
public class Migration_0015_KeywordActionsLocales : Migration
{
    // Keys removed by this pass — delete any lingering entries that stale installs still carry.
    private static readonly string[] _orphanedResourceNames = new[]
    {
        "Plugins.Misc.InstagramAutomation.Keyword.Buttons.Toggle",
        "Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Modal.Intro",
        "Plugins.Misc.InstagramAutomation.Keyword.NotFound",
    };

    private readonly INopDataProvider _dataProvider;

    public Migration_0015_KeywordActionsLocales(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public override void Down()
    {
    }

    /// <summary>
    /// For each language, upserts run first and the retired-key deletions run afterwards. If a
    /// retired name also appeared in the status table, it would be inserted and then immediately
    /// removed.
    /// </summary>
    public override void Up()
    {
        var languages = _dataProvider.GetTable<Language>().ToList();
        var existingResources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
        {
            var culture = language.LanguageCulture ?? string.Empty;
            var seo = language.UniqueSeoCode ?? string.Empty;
            var spanish = culture.StartsWith("es", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("mx", System.StringComparison.OrdinalIgnoreCase)
                || seo.Equals("es", System.StringComparison.OrdinalIgnoreCase);

            // Uses the same delete-then-insert pattern as the other locale steps, fed by
            // InstagramKeywordDesignerStatusLocaleResources.
            foreach (var (resourceName, texts) in InstagramKeywordDesignerStatusLocaleResources.Resources)
            {
                var value = spanish ? texts.Es : texts.En;

                var existing = existingResources
                    .FirstOrDefault(x => x.ResourceName.ToLower() == resourceName.ToLower()
                        && x.LanguageId == language.Id);
                if (existing is not null)
                    _dataProvider.DeleteEntity(existing);

                _dataProvider.InsertEntity(new LocaleStringResource
                {
                    ResourceName = resourceName,
                    ResourceValue = value,
                    LanguageId = language.Id
                });
            }

            // Only deletes and never inserts. A retired key that has no row for this language is
            // skipped without an error.
            foreach (var orphanedName in _orphanedResourceNames)
            {
                // Uses the same case-insensitive match as the upsert. For each retired key, one
                // row for this language is removed.
                var existing = existingResources
                    .FirstOrDefault(x => x.ResourceName.ToLower() == orphanedName.ToLower()
                        && x.LanguageId == language.Id);
                if (existing is not null)
                    _dataProvider.DeleteEntity(existing);
            }
        }
    }
}

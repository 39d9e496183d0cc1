/*
 * Writes the Spanish or English labels, hints and a validation message for the message-polling
 * settings into every language in the database. For each resource name and language, it deletes
 * the existing row and inserts a new one. A culture starting with "es", or an SEO code of "es" or
 * "mx", selects Spanish. Any other language gets English. Running it again leaves the same text in
 * place.
 */
using FluentMigrator;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Data.Migrations;

namespace Nop.Plugin.Misc.InstagramAutomation.Data.Migrations;

/// <summary>
/// Locale strings for the message-polling option on the configuration form.
/// Custom Up(): idempotent — it deletes any pre-existing value for each resource/language pair
/// before inserting, so it is safe in every rebuild scenario (Start from scratch / Rebuild / Install)
/// where the text may already be present in English.
/// </summary>
[NopMigration("2026/06/25 14:30:00", "Nop.Plugin.Misc.InstagramAutomation message polling locales", MigrationProcessType.Update)]
public class Migration_0005_MessagePollingLocales : Migration
{
    /// <summary>
    /// Provider passed in through the constructor. It reads the Language and LocaleStringResource
    /// tables and deletes and inserts rows directly.
    /// </summary>
    private readonly INopDataProvider _dataProvider;

    public Migration_0005_MessagePollingLocales(INopDataProvider dataProvider)
    {
        _dataProvider = dataProvider;
    }

    public override void Up()
    {
        // Five resources: the polling toggle and its hint, the poll interval and its hint, and the
        // message shown when the interval is negative. Each value is a pair of Spanish and English
        // text.
        var resourceTexts = new Dictionary<string, (string es, string en)>
        {
            ["Plugins.Misc.InstagramAutomation.Fields.MessagePollingEnabled"] = (
                "Sondear mensajes directos",
                "Poll for direct messages"),
            ["Plugins.Misc.InstagramAutomation.Fields.MessagePollingEnabled.Hint"] = (
                "Lee los mensajes directos entrantes nuevos desde la API de conversaciones para que los flujos de DM avancen aunque Meta no entregue el webhook de mensajes. Se recomienda dejarlo activado.",
                "Read new incoming direct messages from the conversations API so guided DM flows advance even when Meta does not deliver the messages webhook. Recommended to leave on."),
            ["Plugins.Misc.InstagramAutomation.Fields.MessagePollMinIntervalSeconds"] = (
                "Intervalo de sondeo de mensajes (segundos)",
                "Message poll interval (seconds)"),
            ["Plugins.Misc.InstagramAutomation.Fields.MessagePollMinIntervalSeconds.Hint"] = (
                "Mínimo de segundos entre dos sondeos de la misma conversación. 0 sondea en cada ejecución de la tarea; auméntalo para reducir las llamadas a la Graph API.",
                "Minimum number of seconds between two polls of the same conversation. 0 polls on every task run; increase it to reduce Graph API calls."),
            ["Plugins.Misc.InstagramAutomation.Fields.MessagePollMinIntervalSeconds.Invalid"] = (
                "El valor no puede ser negativo.",
                "The value cannot be negative.")
        };

        // The languages are loaded into memory once, while the resource table stays a query that
        // is run again for each lookup.
        var languages = _dataProvider.GetTable<Language>().ToList();
        var resources = _dataProvider.GetTable<LocaleStringResource>();

        foreach (var language in languages)
            foreach (var (resourceName, text) in resourceTexts)
            {
                // Null culture or SEO values are treated as empty strings. For example, a language
                // with culture "fr-FR" and SEO code "fr" fails all three checks and gets English.
                var isSpanish = (language.LanguageCulture ?? string.Empty).StartsWith("es", StringComparison.OrdinalIgnoreCase)
                    || (language.UniqueSeoCode ?? string.Empty).Equals("mx", StringComparison.OrdinalIgnoreCase)
                    || (language.UniqueSeoCode ?? string.Empty).Equals("es", StringComparison.OrdinalIgnoreCase);
                var value = isSpanish ? text.es : text.en;

                // The comparison lowercases both sides, so a row stored with different casing
                // still counts as the same resource and is removed.
                var localeResource = resources.FirstOrDefault(x => x.ResourceName.ToLower() == resourceName.ToLower() && x.LanguageId == language.Id);
                if (localeResource is not null)
                    _dataProvider.DeleteEntity(localeResource);

                // The new row is written after the delete, so each resource name and language is
                // left with the text from this run.
                _dataProvider.InsertEntity(new LocaleStringResource
                {
                    ResourceName = resourceName,
                    ResourceValue = value,
                    LanguageId = language.Id
                });
            }
    }

    /// <summary>
    /// Rolling back removes nothing, and the resources stay in the table.
    /// </summary>
    public override void Down()
    {
        // No down — resources stay until the plugin is uninstalled
    }
}

/*
 * Checks what the plugin's install leaves in a fresh SQLite database: its 13 prefixed tables, 11
 * administrator permissions, one disabled schedule task, 18 active shared flow templates,
 * generated secrets, digest defaults and localized strings in both seeded languages. The second
 * test installs twice and shows that the task and templates are not duplicated. OwnedTasks is a
 * FROM/WHERE fragment that the other lifecycle test classes also prepend "SELECT COUNT(*) " to, so
 * it must stay a clause that accepts further "AND ..." conditions.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Localization;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Lifecycle;

public class InstallTests
{
    /// <summary>
    /// Matches the task only by its full type name, so schedule tasks of any other type are never
    /// counted.
    /// </summary>
    internal const string OwnedTasks = "FROM ScheduleTask WHERE Type = 'Nop.Plugin.Misc.InstagramAutomation.Services.ScheduleTasks.InstagramAutomationTask'";

    [Fact]
    public async Task Install_stores_tables_settings_strings_permissions_task_and_templates()
    {
        // Each test builds its own host on its own database file, so counts start from the seeded
        // database and never from another test's rows.
        using var host = await LifecycleHost.CreateAsync();
        host.Execute("UPDATE Language SET UniqueSeoCode = 'es' WHERE LanguageCulture = 'es-MX'"); // Mexican Spanish under the plain Spanish code

        await host.InstallAsync();

        // ESCAPE '!' turns the underscore into a literal, so the pattern matches names starting
        // with "NORBETRO_"; an unescaped "_" would match any single character.
        Assert.Equal(13, host.Count("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name LIKE 'NORBETRO!_%' ESCAPE '!'"));
        // Counts only permissions mapped to the Administrators role, so 11 means every plugin
        // permission record has that mapping.
        Assert.Equal(11, host.Count("SELECT COUNT(*) FROM PermissionRecord p JOIN PermissionRecordRoleMapping m ON m.PermissionRecordId = p.Id "
            + "WHERE p.SystemName LIKE 'Misc.InstagramAutomation.%' AND m.RoleName = 'Administrators'"));
        Assert.Equal(1, host.Count("SELECT COUNT(*) " + OwnedTasks + " AND Enabled = 0"));
        Assert.Equal(18, host.Count("SELECT COUNT(*) FROM NORBETRO_FlowTemplate WHERE StoreId = 0 AND Active = 1"));
        // The recorded version is the host's Descriptor.Version, "1.1".
        Assert.Equal("1.1", host.Descriptor.InstalledPlugins.GetInstalledVersion(InstagramAutomationDefaults.SystemName));

        await host.RunAsync(async (_, services) =>
        {
            var settings = await services.GetRequiredService<ISettingService>().LoadSettingAsync<InstagramAutomationSettings>();
            // The verify token is stored encrypted and must decrypt to 64 lowercase hex
            // characters; the Telegram secret is stored as plain text of the same shape.
            Assert.Matches("^[0-9a-f]{64}$", services.GetRequiredService<IEncryptionService>().DecryptText(settings.WebhookVerifyTokenEncrypted));
            Assert.Matches("^[0-9a-f]{64}$", settings.TelegramWebhookSecret);
            // Digest defaults compared as one tuple: schedule mode 3, 10:00, days "1,2,3,4,5".
            Assert.Equal((3, "10:00", "1,2,3,4,5"), (settings.DigestScheduleModeId, settings.DigestTimeOfDay, settings.DigestDaysOfWeek));

            var languages = await services.GetRequiredService<IRepository<Language>>().Table.OrderBy(language => language.Id).ToListAsync();
            var localization = services.GetRequiredService<ILocalizationService>();
            var menuRoot = new List<string>();
            foreach (var language in languages)
                menuRoot.Add(await localization.GetResourceAsync("Plugins.Misc.InstagramAutomation.Menu.Root", language.Id, returnEmptyIfNotFound: true));
            // Languages are read in Id order, so English comes first; returnEmptyIfNotFound makes
            // a missing entry come back empty and fail this comparison.
            Assert.Equal(["Instagram Automation", "Automatización Instagram"], menuRoot);
        });

        // Every string is there in both languages, English where there is no Spanish text.
        const string strings = "SELECT COUNT(*) FROM LocaleStringResource WHERE ResourceName LIKE 'Plugins.Misc.InstagramAutomation.%' AND LanguageId = ";
        // Equal counts for language ids 1 and 2 mean no string was stored for one language only.
        Assert.Equal(host.Count(strings + 1), host.Count(strings + 2));
    }

    [Fact]
    public async Task Installing_again_adds_no_second_task_or_template()
    {
        using var host = await LifecycleHost.CreateAsync();

        await host.InstallAsync();
        await host.InstallAsync();

        Assert.Equal(1, host.Count("SELECT COUNT(*) " + OwnedTasks));
        Assert.Equal(18, host.Count("SELECT COUNT(*) FROM NORBETRO_FlowTemplate"));
    }
}

using Microsoft.Extensions.DependencyInjection;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Lifecycle;

public class UpdateTests
{
    /// <summary>
    /// Ends on an open quote: callers append the lowercase setting name and the closing quote, e.g.
    /// Settings + "flowmessagecooldownseconds'" yields "... Name =
    /// 'instagramautomationsettings.flowmessagecooldownseconds'".
    /// </summary>
    private const string Settings = "FROM Setting WHERE StoreId = 0 AND Name = 'instagramautomationsettings.";

    [Fact]
    public async Task Update_removes_obsolete_strings_adds_missing_settings_keeps_saved_ones_and_migrates_once()
    {
        using var host = await LifecycleHost.CreateAsync();
        // Set before install so that install records version 1.0 and the update below really moves
        // from 1.0 to 1.1.
        host.Descriptor.Version = "1.0";
        await host.InstallAsync();

        // What an older version left behind.
        await host.RunAsync(async (_, services) =>
        {
            await services.GetRequiredService<ILocalizationService>().AddOrUpdateLocaleResourceAsync(
                new Dictionary<string, string> { ["Plugins.Misc.InstagramAutomation.Fields.NotifyByPush"] = "Notify by push" });
            var settingService = services.GetRequiredService<ISettingService>();
            // Saves only TokenRefreshThresholdDays, with 42 as a value the update must keep.
            await settingService.SaveSettingAsync(new InstagramAutomationSettings { TokenRefreshThresholdDays = 42 }, x => x.TokenRefreshThresholdDays);
        });
        // Removes a setting outright, so the update has to add it back; the check below expects
        // its default, "5".
        host.Execute("DELETE " + Settings + "flowmessagecooldownseconds'");
        // Inserts a raw row for a setting name that the update is expected to delete.
        host.Execute("INSERT INTO Setting (Name, Value, StoreId) VALUES ('instagramautomationsettings.licenseenforcementenabled', 'True', 0)");
        // VersionInfo holds one row per applied migration; this is the count after install.
        var appliedAtInstall = host.Count("SELECT COUNT(*) FROM VersionInfo");

        host.Descriptor.Version = "1.1";
        // Runs the Update migrations and then the plugin's update from "1.0" to the Descriptor's
        // "1.1".
        await host.UpdateAsync("1.0");

        Assert.Equal(0, host.Count("SELECT COUNT(*) FROM LocaleStringResource WHERE ResourceName LIKE '%.Fields.NotifyByPush'"));
        Assert.Equal("5", host.Scalar<string>("SELECT Value " + Settings + "flowmessagecooldownseconds'"));
        Assert.Equal("42", host.Scalar<string>("SELECT Value " + Settings + "tokenrefreshthresholddays'"));
        Assert.Equal(0, host.Count("SELECT COUNT(*) " + Settings + "licenseenforcementenabled'"));
        Assert.Equal("1.1", host.Descriptor.InstalledPlugins.GetInstalledVersion(InstagramAutomationDefaults.SystemName));

        var appliedAtUpdate = host.Count("SELECT COUNT(*) FROM VersionInfo");
        // The update applied at least one migration that install had not.
        Assert.True(appliedAtUpdate > appliedAtInstall);
        await host.RunAsync((plugin, services) =>
        {
            // Applying the Update migrations a second time must add no VersionInfo rows, because
            // already-applied ones are recorded there and skipped.
            services.GetRequiredService<IMigrationManager>().ApplyUpMigrations(plugin.GetType().Assembly, MigrationProcessType.Update);
            return Task.CompletedTask;
        });
        Assert.Equal(appliedAtUpdate, host.Count("SELECT COUNT(*) FROM VersionInfo"));
    }
}

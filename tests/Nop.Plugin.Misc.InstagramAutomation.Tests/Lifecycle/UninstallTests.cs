/*
 * After install then uninstall, the schedule task and every permission record and role mapping are
 * gone; these counts cover the whole tables, not just the plugin's rows. Plugin settings, strings
 * and all 13 tables remain, and the descriptor no longer reports an installed version.
 */
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Lifecycle;

public class UninstallTests
{
    [Fact]
    public async Task Uninstall_removes_the_task_and_permissions_and_keeps_settings_strings_and_tables()
    {
        using var host = await LifecycleHost.CreateAsync();
        await host.InstallAsync();

        await host.RunAsync((plugin, _) => plugin.UninstallAsync());

        Assert.Equal(0, host.Count("SELECT COUNT(*) " + InstallTests.OwnedTasks));
        Assert.Equal(0, host.Count("SELECT COUNT(*) FROM PermissionRecord"));
        Assert.Equal(0, host.Count("SELECT COUNT(*) FROM PermissionRecordRoleMapping"));
        // Setting names are stored in lowercase, so the pattern uses the lowercase prefix.
        Assert.True(host.Count("SELECT COUNT(*) FROM Setting WHERE Name LIKE 'instagramautomationsettings.%'") > 0);
        Assert.True(host.Count("SELECT COUNT(*) FROM LocaleStringResource WHERE ResourceName LIKE 'Plugins.Misc.InstagramAutomation.%'") > 0);
        Assert.Equal(13, host.Count("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name LIKE 'NORBETRO!_%' ESCAPE '!'"));
        Assert.Null(host.Descriptor.InstalledPlugins.GetInstalledVersion(InstagramAutomationDefaults.SystemName));
    }
}

/*
 * Covers two rules the plugin enforces after install. Without a licence key, one active keyword
 * locks keyword creation for its store. An update, even to the same version, leaves exactly one
 * schedule task of the plugin's type.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Licensing;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Services.ScheduleTasks;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Lifecycle;

public class PluginRulesTests
{
    [Fact]
    public async Task Without_a_licence_key_a_store_with_one_keyword_cannot_create_another()
    {
        using var host = await LifecycleHost.CreateAsync();
        await host.InstallAsync();

        await host.RunAsync(async (_, services) =>
        {
            // The store id comes from IStoreContext, so the lock check and the keyword use the
            // same store the plugin resolves.
            var storeId = (await services.GetRequiredService<IStoreContext>().GetCurrentStoreAsync()).Id;
            var licenseService = services.GetRequiredService<IInstagramAutomationLicenseService>();
            // No keyword exists yet, so creation is still open.
            Assert.False(await licenseService.IsKeywordCreationLockedAsync(storeId));

            await services.GetRequiredService<IInstagramKeywordService>().InsertKeywordAsync(new InstagramKeyword
            {
                Keyword = "hola", StoreId = storeId, PlatformId = (int)SocialPlatform.Instagram, Active = true
            });

            // A single active keyword is enough to lock creation.
            Assert.True(await licenseService.IsKeywordCreationLockedAsync(storeId));
        });
        // The lock check and the insert wrote no rows to the Log table.
        Assert.Equal(0, host.Count("SELECT COUNT(*) FROM Log"));
    }

    [Fact]
    public async Task Update_leaves_one_owned_schedule_task()
    {
        using var host = await LifecycleHost.CreateAsync();
        await host.InstallAsync();
        // Adds a second task with the plugin's name and type on top of the one install created.
        await host.RunAsync((_, services) => services.GetRequiredService<IScheduleTaskService>().InsertTaskAsync(new ScheduleTask
        {
            Name = InstagramAutomationDefaults.AutomationTaskName,
            Type = InstagramAutomationDefaults.AutomationTaskType,
            Seconds = 60
        }));
        Assert.Equal(2, host.Count("SELECT COUNT(*) " + InstallTests.OwnedTasks));

        // From-version and to-version are both "1.1", so the duplicate is removed even when the
        // version does not change.
        await host.RunAsync((plugin, _) => plugin.UpdateAsync("1.1", "1.1"));

        Assert.Equal(1, host.Count("SELECT COUNT(*) " + InstallTests.OwnedTasks));
    }
}

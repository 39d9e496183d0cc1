/*
 * License checks: overall status, whether a store is licensed by id or by host, the trial keyword
 * lock and usage counts, and cache invalidation.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Licensing;

public interface IInstagramAutomationLicenseService
{
    Task<InstagramAutomationLicenseStatus> GetStatusAsync();

    Task<bool> IsStoreLicensedAsync(int storeId);

    Task<bool> IsStoreLicensedAsync(string host);

    Task<bool> IsKeywordCreationLockedAsync(int storeId);

    Task<(int Used, int Limit)> GetTrialKeywordUsageAsync(int storeId);

    void InvalidateCache();
}

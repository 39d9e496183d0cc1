/*
 * Decides whether the plugin is licensed for a store's host and enforces the trial keyword limit.
 * A host comes from the current request (GetStatusAsync), from a store record
 * (ResolveStoreHostAsync) or from a caller's string, and NormalizeHost reduces it to a bare
 * lowercase ASCII name. ResolveStatusForHostAsync caches one status per host; BuildStatusAsync
 * computes that status from the stored license key, which LicenseVerifier checks. An exception
 * while building a status yields a fail-open status that counts as valid, and the keyword helpers
 * likewise return the unlocked result on errors.
 */
using Microsoft.AspNetCore.Hosting;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Stores;

namespace Nop.Plugin.Misc.InstagramAutomation.Licensing;

public class InstagramAutomationLicenseService : IInstagramAutomationLicenseService
{
    private readonly IInstagramKeywordService _keywordService;
    private readonly ILogger _logger;
    private readonly ISettingService _settingService;
    private readonly IStaticCacheManager _staticCacheManager;
    private readonly IStoreContext _storeContext;
    private readonly IStoreService _storeService;
    private readonly IWebHelper _webHelper;

    public InstagramAutomationLicenseService(
        IInstagramKeywordService keywordService,
        ILogger logger,
        ISettingService settingService,
        IStaticCacheManager staticCacheManager,
        IStoreContext storeContext,
        IStoreService storeService,
        IWebHelper webHelper,
        IWebHostEnvironment webHostEnvironment)
    {
        _keywordService = keywordService;
        _logger = logger;
        _settingService = settingService;
        _staticCacheManager = staticCacheManager;
        _storeContext = storeContext;
        _storeService = storeService;
        _webHelper = webHelper;
    }

    private static string NormalizeHost(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        var host = value.Trim().ToLowerInvariant();

        var schemeIndex = host.IndexOf("://", StringComparison.Ordinal);
        if (schemeIndex >= 0)
            host = host[(schemeIndex + 3)..];

        var slashIndex = host.IndexOf('/');
        if (slashIndex >= 0)
            host = host[..slashIndex];

        var portIndex = host.IndexOf(':');
        if (portIndex >= 0)
            host = host[..portIndex];

        if (host.StartsWith("www.", StringComparison.Ordinal))
            host = host[4..];

        host = host.TrimEnd('.');

        try
        {
            // IdnMapping turns a Unicode name into its ASCII (punycode) form; if it throws, the
            // name is kept as it was and matching goes ahead.
            host = new System.Globalization.IdnMapping().GetAscii(host);
        }
        catch
        {
        }

        return host;
    }

    /// <summary>
    /// Matches the exact domain or any subdomain of it: "a.shop.example" matches "shop.example",
    /// but "myshop.example" does not, because a dot is required before the domain. Both sides must
    /// already be lowercase, since the comparison is ordinal.
    /// </summary>
    private static bool HostMatchesDomain(string host, string domain)
    {
        if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(domain))
            return false;

        return string.Equals(host, domain, StringComparison.Ordinal)
               || host.EndsWith("." + domain, StringComparison.Ordinal);
    }

    public virtual async Task<InstagramAutomationLicenseStatus> GetStatusAsync()
    {
        var currentHost = NormalizeHost(_webHelper.GetStoreLocation());
        return await ResolveStatusForHostAsync(currentHost);
    }

    public virtual async Task<bool> IsStoreLicensedAsync(int storeId)
    {
        var host = await ResolveStoreHostAsync(storeId);
        return (await ResolveStatusForHostAsync(host)).IsValid;
    }

    public virtual async Task<bool> IsStoreLicensedAsync(string host)
    {
        return (await ResolveStatusForHostAsync(NormalizeHost(host))).IsValid;
    }

    /// <summary>
    /// A valid license never locks. Otherwise the store locks once its keyword count reaches
    /// TrialMaxKeywords (1), so the first keyword can be created and the second cannot. Any error
    /// returns false, leaving creation unlocked.
    /// </summary>
    public virtual async Task<bool> IsKeywordCreationLockedAsync(int storeId)
    {
        try
        {
            var host = await ResolveStoreHostAsync(storeId);
            if ((await ResolveStatusForHostAsync(host)).IsValid)
                return false;

            return await CountStoreKeywordsAsync(storeId) >= InstagramAutomationLicenseDefaults.TrialMaxKeywords;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Reports trial usage against the limit whatever the license state; on an error it reports
    /// zero used.
    /// </summary>
    public virtual async Task<(int Used, int Limit)> GetTrialKeywordUsageAsync(int storeId)
    {
        try
        {
            var keywordsUsed = await CountStoreKeywordsAsync(storeId);
            return (keywordsUsed, InstagramAutomationLicenseDefaults.TrialMaxKeywords);
        }
        catch
        {
            return (0, InstagramAutomationLicenseDefaults.TrialMaxKeywords);
        }
    }

    public virtual void InvalidateCache()
    {
        _staticCacheManager.RemoveByPrefixAsync(InstagramAutomationLicenseDefaults.LicenseStatusCacheKey);
    }

    /// <summary>
    /// Only the total is needed, so a one-item page is requested and its TotalCount read.
    /// </summary>
    private async Task<int> CountStoreKeywordsAsync(int storeId)
    {
        return (await _keywordService.SearchKeywordsAsync(
            storeId,
            null,
            null,
            null,
            false,
            pageIndex: 0,
            pageSize: 1)).TotalCount;
    }

    private async Task<InstagramAutomationLicenseStatus> ResolveStatusForHostAsync(string host)
    {
        // Each host gets its own entry under the license prefix, so a status is built at most once
        // per host while its entry stays cached.
        var cacheKey = _staticCacheManager.PrepareKeyForDefaultCache(
            new CacheKey($"{InstagramAutomationLicenseDefaults.LicenseStatusCacheKey}.{host}"));

        return await _staticCacheManager.GetAsync(cacheKey, async () => await BuildStatusAsync(host));
    }

    private async Task<InstagramAutomationLicenseStatus> BuildStatusAsync(string host)
    {
        try
        {
            if (!InstagramAutomationLicenseDefaults.EnforcementOn)
                return new InstagramAutomationLicenseStatus { IsValid = true, CurrentHost = host };

            var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>();
            var payload = LicenseVerifier.Verify(settings.LicenseKey);

            if (payload == null)
                return InstagramAutomationLicenseStatus.Trial(host);

            // Blank entries are dropped and the rest trimmed and lowercased, so they compare
            // ordinally against the normalized host.
            var licensedDomains = (payload.Domains ?? Array.Empty<string>())
                .Where(d => !string.IsNullOrWhiteSpace(d))
                .Select(d => d.Trim().ToLowerInvariant())
                .ToArray();

            var now = DateTime.UtcNow;

            var expired = payload.ExpiresAt.HasValue && payload.ExpiresAt.Value < now;
            // Grace applies only once the license has expired and while expiry plus
            // GracePeriodDays is still at or after now; a license with no ExpiresAt is never
            // expired.
            var inGracePeriod = expired && payload.ExpiresAt!.Value.AddDays(InstagramAutomationLicenseDefaults.GracePeriodDays) >= now;
            var hardExpired = expired && !inGracePeriod;
            var isTrial = string.Equals(payload.Type, "Trial", StringComparison.OrdinalIgnoreCase);

            // A MaxDomains of zero or less means the whole list is checked. Otherwise only the
            // first MaxDomains entries count, so MaxDomains 2 with three domains ignores the
            // third.
            var maxDomains = payload.MaxDomains > 0 ? payload.MaxDomains : licensedDomains.Length;
            var allowed = false;
            foreach (var domain in licensedDomains.Take(maxDomains))
            {
                if (HostMatchesDomain(host, domain))
                {
                    allowed = true;
                    break;
                }
            }

            // Valid only when the host matches, the type is not "Trial" (in any case) and the
            // license is not past grace; a correctly signed trial key therefore still reports as
            // not valid.
            var isValid = allowed && !isTrial && !hardExpired;

            return new InstagramAutomationLicenseStatus
            {
                IsValid = isValid,
                HasSignedLicense = true,
                IsExpired = hardExpired,
                IsInGracePeriod = inGracePeriod && allowed && !isTrial,
                IsDevelopmentHost = false,
                Edition = payload.Edition,
                Tier = payload.Tier,
                Type = payload.Type,
                LicensedDomains = licensedDomains,
                MaxDomains = maxDomains,
                ExpiresAtUtc = payload.ExpiresAt,
                LicensedTo = payload.LicensedTo,
                CurrentHost = host
            };
        }
        catch (Exception exception)
        {
            await _logger.ErrorAsync(
                $"InstagramAutomation: license evaluation failed for host '{host}'; failing open so nothing is gated.",
                exception);

            return InstagramAutomationLicenseStatus.FailOpen(host);
        }
    }

    /// <summary>
    /// Looks up the store by id, or takes the current store for an id of 0 or less. It prefers the
    /// store's Url, then the first entry of Hosts split on commas, semicolons or line breaks. With
    /// neither, or if a lookup throws, it falls back to the current request's store location.
    /// </summary>
    private async Task<string> ResolveStoreHostAsync(int storeId)
    {
        try
        {
            Store store = storeId > 0
                ? await _storeService.GetStoreByIdAsync(storeId)
                : await _storeContext.GetCurrentStoreAsync();

            if (store != null)
            {
                if (!string.IsNullOrWhiteSpace(store.Url))
                    return NormalizeHost(store.Url);

                if (!string.IsNullOrWhiteSpace(store.Hosts))
                {
                    var firstHost = store.Hosts
                        .Split(new[] { ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .FirstOrDefault();

                    if (!string.IsNullOrWhiteSpace(firstHost))
                        return NormalizeHost(firstHost);
                }
            }
        }
        catch
        {
        }

        return NormalizeHost(_webHelper.GetStoreLocation());
    }
}

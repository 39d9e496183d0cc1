/*
 * Throttles messages per account through cache entries: an hourly counter keyed by the current UTC
 * hour, checked by CanSendAsync and raised by RecordSendAsync after each send, and a per-recipient
 * flag whose cache expiry acts as the cooldown.
 */
using Nop.Core.Caching;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Graph;

/// <summary>
/// Per-account DM rate limiter backed by the static cache. Two layers:
/// 1) per-hour count for the account (account-level cap = MaxPerHour).
/// 2) per-recipient cooldown — same recipient cannot be DMed again until cooldownSeconds passes.
/// </summary>
public class MetaGraphRateLimiter : IMetaGraphRateLimiter
{
    private const int WINDOW_CACHE_MINUTES = 120; // window stays open 2 hours, count is hourly bucket.
    private readonly IStaticCacheManager _staticCacheManager;

    public MetaGraphRateLimiter(IStaticCacheManager staticCacheManager)
    {
        _staticCacheManager = staticCacheManager;
    }

    private static CacheKey BuildWindowKey(int socialAccountId)
    {
        // The key changes at the top of each UTC hour, so the count restarts from zero then rather
        // than sliding; sends at 14:59 and 15:00 fall in different buckets.
        var bucket = DateTime.UtcNow.ToString("yyyyMMddHH");
        return new CacheKey($"Nop.Plugin.Misc.InstagramAutomation.RateLimit.{socialAccountId}.{bucket}"){CacheTime = WINDOW_CACHE_MINUTES};
    }

    public async Task<bool> CanSendAsync(int socialAccountId, int maxPerHour)
    {
        // A cap of zero or less blocks every send.
        if (maxPerHour <= 0) return false;
        var used = await _staticCacheManager.GetAsync(BuildWindowKey(socialAccountId), 0);
        return used < maxPerHour;
    }

    public async Task RecordSendAsync(int socialAccountId)
    {
        var key = BuildWindowKey(socialAccountId);
        var used = await _staticCacheManager.GetAsync(key, 0);
        await _staticCacheManager.SetAsync(key, used + 1);
    }

    public async Task<bool> CanSendToRecipientAsync(int socialAccountId, string recipient, int cooldownSeconds)
    {
        // A disabled cooldown or a missing recipient never blocks.
        if (cooldownSeconds <= 0 || string.IsNullOrEmpty(recipient)) return true;

        var key = BuildRecipientKey(socialAccountId, recipient, cooldownSeconds);
        var cooling = await _staticCacheManager.GetAsync(key, false);
        return !cooling;
    }

    public async Task RecordSendToRecipientAsync(int socialAccountId, string recipient, int cooldownSeconds)
    {
        if (string.IsNullOrEmpty(recipient) || cooldownSeconds <= 0) return;
        var key = BuildRecipientKey(socialAccountId, recipient, cooldownSeconds);
        await _staticCacheManager.SetAsync(key, true);
    }

    private static CacheKey BuildRecipientKey(int socialAccountId, string recipient, int cooldownSeconds)
    {
        // Cache lifetimes are whole minutes, so the cooldown rounds up: 90 seconds gives ceil(1.5)
        // = 2 minutes, and 30 seconds gives 1.
        var minutes = Math.Max(1, (int)Math.Ceiling(cooldownSeconds / 60.0));
        // The key leaves out the cooldown, so the lifetime set when recording decides when the
        // recipient is free again.
        return new CacheKey($"Nop.Plugin.Misc.InstagramAutomation.Cooldown.{socialAccountId}.{recipient}"){CacheTime = minutes};
    }
}

/*
 * Handles opt-out records: lookup, search, the per-account check, and add and delete.
 */
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <summary>
/// Per-account opt-out list.
/// </summary>
public interface IOptOutService
{
    Task<SocialOptOut> GetOptOutByIdAsync(int optOutId);

    Task<IPagedList<SocialOptOut>> SearchOptOutsAsync(
        int storeId = 0,
        int? socialAccountId = null,
        string fromUser = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue);

    Task<bool> IsOptedOutAsync(int socialAccountId, string fromUser);

    /// <summary>
    /// Synchronous: checks a message text against the given opt-out keywords string with no
    /// database lookup.
    /// </summary>
    bool IsOptOutText(string text, string optOutKeywords);

    /// <summary>
    /// Returns the stored record to the caller.
    /// </summary>
    Task<SocialOptOut> AddOptOutAsync(int storeId, int socialAccountId, string fromUser);

    Task DeleteOptOutAsync(SocialOptOut optOut);
}

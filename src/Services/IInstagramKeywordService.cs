/*
 * Manages keywords: create, update and delete, paged search, and active keywords per store and
 * platform. It also provides synchronous helpers that match comment text against already loaded
 * keywords and their trigger variants.
 */
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramKeywordService
{
    Task<InstagramKeyword> GetKeywordByIdAsync(int keywordId);

    Task<IPagedList<InstagramKeyword>> SearchKeywordsAsync(
        int storeId = 0,
        SocialPlatform? platform = null,
        int? socialAccountId = null,
        string keyword = null,
        bool activeOnly = false,
        int pageIndex = 0,
        int pageSize = int.MaxValue);

    /// <summary>
    /// socialAccountId is optional, so callers can ask for a store and platform without naming an
    /// account.
    /// </summary>
    Task<IList<InstagramKeyword>> GetActiveKeywordsAsync(int storeId, SocialPlatform platform, int? socialAccountId = null);

    /// <summary>
    /// Matches the comment text against the keywords for <paramref name="postId"/>. Returns null if there is no match.
    /// </summary>
    InstagramKeyword MatchKeyword(IList<InstagramKeyword> keywords, string commentText, string postId);

    /// <summary>
    /// Synchronous like MatchKeyword, working on a keyword the caller has already loaded.
    /// </summary>
    string FindMatchingVariant(InstagramKeyword keyword, string commentText);

    /// <summary>
    /// Returns a read-only list, so callers get the variants without a way to change them through
    /// this result.
    /// </summary>
    IReadOnlyList<string> GetTriggerVariants(InstagramKeyword keyword);

    Task InsertKeywordAsync(InstagramKeyword keyword);

    Task UpdateKeywordAsync(InstagramKeyword keyword);

    Task DeleteKeywordAsync(InstagramKeyword keyword);
}

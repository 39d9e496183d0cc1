/*
 * Holds keyword rules that fire on comment text and matches incoming comments against them.
 * GetActiveKeywordsAsync caches the active rules per store and platform, then narrows them by
 * social account in memory. MatchKeyword walks that ordered list and returns the first rule whose
 * post restriction and trigger variants fit the comment. Triggers are lower-cased, optionally
 * stripped of accents, and then tested as exact, substring or whole-word matches. Every insert,
 * update and delete clears all cached active lists.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public class InstagramKeywordService : IInstagramKeywordService
{
    /// <summary>
    /// Shared by the per-store key and the prefix removal, so one call clears every store and
    /// platform entry.
    /// </summary>
    private const string ACTIVE_KEYWORDS_PREFIX = "Nop.Plugin.Misc.InstagramAutomation.ActiveKeywords.";

    private readonly IRepository<InstagramKeyword> _keywordRepository;
    private readonly IStaticCacheManager _staticCacheManager;

    public InstagramKeywordService(
        IRepository<InstagramKeyword> keywordRepository,
        IStaticCacheManager staticCacheManager)
    {
        _keywordRepository = keywordRepository;
        _staticCacheManager = staticCacheManager;
    }

    private static CacheKey BuildActiveKeywordsKey(int storeId, SocialPlatform platform)
    {
        // Store 3 and a platform whose numeric value is 1 give a key ending in ActiveKeywords.3.1.
        return new CacheKey($"{ACTIVE_KEYWORDS_PREFIX}{storeId}.{(int)platform}");
    }

    /// <summary>
    /// Lower-cases invariantly. When asked, it also strips accents by decomposing to FormD,
    /// dropping non-spacing marks and recomposing to FormC, so "Café" becomes "cafe". Null or empty
    /// input yields an empty string.
    /// </summary>
    private static string Normalize(string value, bool normalizeAccents)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var normalized = value.ToLowerInvariant();

        if (!normalizeAccents)
            return normalized;

        var formD = normalized.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(formD.Length);

        foreach (var ch in formD)
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                sb.Append(ch);

        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    private static bool IsMatch(InstagramKeyword keyword, string normalizedText)
    {
        var variants = BuildTriggerVariants(keyword);

        foreach (var variant in variants)
            if (IsVariantMatch(variant, keyword.MatchMode, keyword.NormalizeAccents, normalizedText))
                return true;

        return false;
    }

    private static bool IsVariantMatch(string variant, MatchMode matchMode, bool normalizeAccents, string normalizedText)
    {
        var normalizedKeyword = Normalize(variant, normalizeAccents);
        // A variant made only of combining marks becomes empty once accents are stripped, and such
        // a variant never matches.
        if (string.IsNullOrEmpty(normalizedKeyword))
            return false;

        // Exact compares the whole comment ordinally and Contains looks for a substring. Word
        // needs the escaped keyword bounded by text edges or non-word characters, so "price"
        // matches "the price?" but not "prices". Any other mode never matches.
        return matchMode switch
        {
            MatchMode.Exact => string.Equals(normalizedText, normalizedKeyword, StringComparison.Ordinal),
            MatchMode.Contains => normalizedText.Contains(normalizedKeyword, StringComparison.Ordinal),
            MatchMode.Word => Regex.IsMatch(normalizedText, $@"(^|\W){Regex.Escape(normalizedKeyword)}($|\W)", RegexOptions.CultureInvariant),
            _ => false
        };
    }

    /// <summary>
    /// Returns the primary keyword followed by the entries of the KeywordVariants JSON array. Each
    /// entry is trimmed, and blanks and case-insensitive duplicates are dropped, so Keyword "Price"
    /// with ["price", " cost "] gives Price and cost.
    /// </summary>
    private static List<string> BuildTriggerVariants(InstagramKeyword keyword)
    {
        var variants = new List<string>();

        void AddVariant(string value)
        {
            var trimmed = value?.Trim();

            if (string.IsNullOrEmpty(trimmed))
                return;

            if (variants.Any(existing => string.Equals(existing, trimmed, StringComparison.OrdinalIgnoreCase)))
                return;

            variants.Add(trimmed);
        }

        AddVariant(keyword.Keyword);

        if (string.IsNullOrWhiteSpace(keyword.KeywordVariants))
            return variants;

        try
        {
            // A JSON null yields null and keeps only the primary keyword. A malformed document or
            // a non-string entry throws and is caught below, which also leaves only the primary.
            var extraVariants = JsonSerializer.Deserialize<List<string>>(keyword.KeywordVariants);
            if (extraVariants == null)
                return variants;

            foreach (var variant in extraVariants)
                AddVariant(variant);
        }
        catch (JsonException)
        {
            // Ignore malformed JSON and fall back to the primary trigger.
        }

        return variants;
    }

    public async Task<InstagramKeyword> GetKeywordByIdAsync(int keywordId)
    {
        return await _keywordRepository.GetByIdAsync(keywordId, cache => default);
    }

    public async Task<IPagedList<InstagramKeyword>> SearchKeywordsAsync(int storeId = 0, SocialPlatform? platform = null,
        int? socialAccountId = null, string keyword = null, bool activeOnly = false, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _keywordRepository.Table;

        if (storeId > 0)
            query = query.Where(rule => rule.StoreId == storeId || rule.StoreId == 0);

        if (platform.HasValue)
        {
            var platformId = (int)platform.Value;
            query = query.Where(rule => rule.PlatformId == platformId);
        }

        if (socialAccountId.HasValue)
            query = query.Where(rule => rule.SocialAccountId == socialAccountId.Value);

        if (!string.IsNullOrWhiteSpace(keyword))
            query = query.Where(rule => rule.Keyword.Contains(keyword) || (rule.KeywordVariants != null && rule.KeywordVariants.Contains(keyword)));

        if (activeOnly)
            query = query.Where(rule => rule.Active);

        query = query.OrderBy(rule => rule.DisplayOrder).ThenBy(rule => rule.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    public async Task<IList<InstagramKeyword>> GetActiveKeywordsAsync(int storeId, SocialPlatform platform,
        int? socialAccountId = null)
    {
        var platformId = (int)platform;

        // The cache key omits the account, so one entry holds the rules for every account and the
        // account filter runs afterwards in memory.
        var activeKeywords = await _staticCacheManager.GetAsync(BuildActiveKeywordsKey(storeId, platform), async () =>
            await _keywordRepository.Table
                .Where(rule => (rule.StoreId == storeId || rule.StoreId == 0)
                    && rule.PlatformId == platformId
                    && rule.Active)
                .OrderBy(rule => rule.DisplayOrder)
                .ThenBy(rule => rule.Id)
                .ToListAsync());

        // Rules without an account apply to any account, and a call without an account gets all
        // rules. The cached order is kept, and it decides which rule MatchKeyword picks first.
        return activeKeywords
            .Where(rule => !rule.SocialAccountId.HasValue
                || !socialAccountId.HasValue
                || rule.SocialAccountId.Value == socialAccountId.Value)
            .ToList();
    }

    public InstagramKeyword MatchKeyword(IList<InstagramKeyword> keywords, string commentText, string postId)
    {
        if (keywords == null || keywords.Count == 0 || string.IsNullOrWhiteSpace(commentText))
            return null;

        var normalizedText = Normalize(commentText, false);
        var normalizedTextWithoutAccents = Normalize(commentText, true);

        foreach (var keyword in keywords)
        {
            // A rule tied to a post is skipped for comments on any other post, including when
            // postId is null.
            if (!string.IsNullOrEmpty(keyword.PostId)
                && !string.Equals(keyword.PostId, postId, StringComparison.Ordinal))
                continue;

            var textToCheck = keyword.NormalizeAccents
                ? normalizedTextWithoutAccents
                : normalizedText;

            // List order decides the winner: the first matching rule is returned.
            if (IsMatch(keyword, textToCheck))
                return keyword;
        }

        return null;
    }

    public string FindMatchingVariant(InstagramKeyword keyword, string commentText)
    {
        if (keyword == null || string.IsNullOrWhiteSpace(commentText))
            return null;

        var normalizedText = Normalize(commentText, keyword.NormalizeAccents);

        // Returns the first variant in BuildTriggerVariants order that matches, as the trimmed
        // trigger rather than its normalized form. A null rule or a blank comment gives null.
        return BuildTriggerVariants(keyword)
            .FirstOrDefault(variant => IsVariantMatch(variant, keyword.MatchMode, keyword.NormalizeAccents, normalizedText));
    }

    public IReadOnlyList<string> GetTriggerVariants(InstagramKeyword keyword)
    {
        ArgumentNullException.ThrowIfNull(keyword);

        return BuildTriggerVariants(keyword);
    }

    public async Task InsertKeywordAsync(InstagramKeyword keyword)
    {
        ArgumentNullException.ThrowIfNull(keyword);
        await _keywordRepository.InsertAsync(keyword);
        // Clearing after the write lets the next GetActiveKeywordsAsync reload include this rule.
        // If the insert throws, the cache stays as it was.
        await InvalidateActiveCacheAsync();
    }

    public async Task UpdateKeywordAsync(InstagramKeyword keyword)
    {
        ArgumentNullException.ThrowIfNull(keyword);
        await _keywordRepository.UpdateAsync(keyword);
        await InvalidateActiveCacheAsync();
    }

    public async Task DeleteKeywordAsync(InstagramKeyword keyword)
    {
        ArgumentNullException.ThrowIfNull(keyword);
        await _keywordRepository.DeleteAsync(keyword);
        await InvalidateActiveCacheAsync();
    }

    private async Task InvalidateActiveCacheAsync()
    {
        // Removes the entries of all stores and platforms, not only those the changed rule belongs
        // to.
        await _staticCacheManager.RemoveByPrefixAsync(ACTIVE_KEYWORDS_PREFIX);
    }
}

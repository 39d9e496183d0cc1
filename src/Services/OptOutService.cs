/*
 * Records and queries opt-outs per social account and user. IsOptOutText decides whether a message
 * is an opt-out, AddOptOutAsync records it once per account and user, and IsOptedOutAsync answers
 * the lookup; search and delete serve listing and removal.
 */
using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public class OptOutService : IOptOutService
{
    private readonly IRepository<SocialOptOut> _optOutRepository;

    public OptOutService(IRepository<SocialOptOut> optOutRepository)
    {
        _optOutRepository = optOutRepository;
    }

    public async Task<SocialOptOut?> GetOptOutByIdAsync(int optOutId)
    {
        return await _optOutRepository.GetByIdAsync(optOutId, cache => default);
    }

    public async Task<IPagedList<SocialOptOut>> SearchOptOutsAsync(
        int storeId = 0,
        int? socialAccountId = null,
        string? fromUser = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue)
    {
        var query = _optOutRepository.Table;

        // A positive store id also includes rows with StoreId 0, so those appear in every store's
        // search. A store id of 0 or less applies no store filter.
        if (storeId > 0)
            query = query.Where(optOut => optOut.StoreId == storeId || optOut.StoreId == 0);

        if (socialAccountId.HasValue)
            query = query.Where(optOut => optOut.SocialAccountId == socialAccountId.Value);

        // FromUser matches as a substring, not exactly. The default page size returns all results
        // in one page.
        if (!string.IsNullOrWhiteSpace(fromUser))
            query = query.Where(optOut => optOut.FromUser.Contains(fromUser));

        query = query.OrderByDescending(optOut => optOut.CreatedOnUtc).ThenByDescending(optOut => optOut.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    public async Task<bool> IsOptedOutAsync(int socialAccountId, string fromUser)
    {
        if (string.IsNullOrEmpty(fromUser))
            return false;

        // Matching is exact on account and user and ignores the store.
        return await _optOutRepository.Table.AnyAsync(optOut => optOut.SocialAccountId == socialAccountId && optOut.FromUser == fromUser);
    }

    public bool IsOptOutText(string text, string optOutKeywords)
    {
        if (string.IsNullOrWhiteSpace(text) || string.IsNullOrWhiteSpace(optOutKeywords))
            return false;

        var normalizedText = text.Trim();
        var keywords = optOutKeywords.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // The whole trimmed text must equal one keyword, ignoring case. Example: "stop;
        // unsubscribe" yields "stop" and "unsubscribe", so " STOP " matches but "please stop" does
        // not.
        return keywords.Any(keyword => string.Equals(normalizedText, keyword, StringComparison.OrdinalIgnoreCase));
    }

    public async Task<SocialOptOut?> AddOptOutAsync(int storeId, int socialAccountId, string fromUser)
    {
        if (string.IsNullOrEmpty(fromUser))
            return null;

        // This lookup ignores storeId, so a row for the same account and user under another store
        // is returned instead of a second row being added.
        var existingOptOut = await _optOutRepository.Table.FirstOrDefaultAsync(
            optOut => optOut.SocialAccountId == socialAccountId && optOut.FromUser == fromUser);

        if (existingOptOut is not null)
            return existingOptOut;

        var optOut = new SocialOptOut
        {
            SocialAccountId = socialAccountId,
            FromUser = fromUser,
            CreatedOnUtc = DateTime.UtcNow,
            StoreId = storeId
        };

        await _optOutRepository.InsertAsync(optOut);

        return optOut;
    }

    public async Task DeleteOptOutAsync(SocialOptOut optOut)
    {
        ArgumentNullException.ThrowIfNull(optOut);

        await _optOutRepository.DeleteAsync(optOut);
    }
}

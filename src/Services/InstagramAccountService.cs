using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <summary>
/// Provides messaging-account management for the Instagram Automation plugin.
/// </summary>
public class InstagramAccountService : IInstagramAccountService
{
    #region Fields

    private readonly IRepository<SocialAccount> _accountRepository;
    private readonly IRepository<SocialToken> _tokenRepository;

    #endregion

    #region Ctor

    public InstagramAccountService(IRepository<SocialAccount> accountRepository, IRepository<SocialToken> tokenRepository)
    {
        _accountRepository = accountRepository;
        _tokenRepository = tokenRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets an account by identifier.
    /// </summary>
    public async Task<SocialAccount> GetAccountByIdAsync(int accountId)
    {
        return await _accountRepository.GetByIdAsync(accountId);
    }

    /// <summary>
    /// Gets the account that owns an Instagram account or page identifier, store-specific record first.
    /// </summary>
    public async Task<SocialAccount> GetByExternalIdAsync(int storeId, string externalId)
    {
        // A null, empty or whitespace id returns null without querying, so callers must handle a
        // missing account.
        if (string.IsNullOrWhiteSpace(externalId))
            return null;

        // Descending StoreId puts a store's own record ahead of a shared one with the same
        // ExternalId; for example, with rows for store 3 and store 0, a call with storeId 3
        // returns the store 3 row.
        return await _accountRepository.Table
            .Where(account => (account.StoreId == storeId || account.StoreId == 0) && account.ExternalId == externalId)
            .OrderByDescending(account => account.StoreId)
            .ThenBy(account => account.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Gets a paged list of accounts.
    /// </summary>
    public async Task<IPagedList<SocialAccount>> SearchAccountsAsync(int storeId = 0,
        SocialPlatform? platform = null, string username = null, bool activeOnly = false,
        int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _accountRepository.Table;

        // As with templates, a store id of 0 or less disables the store filter rather than
        // selecting only shared accounts.
        if (storeId > 0)
            query = query.Where(account => account.StoreId == storeId || account.StoreId == 0);

        if (platform.HasValue)
        {
            // The enum is cast outside the expression so the query compares the stored integer
            // PlatformId column directly.
            var platformId = (int)platform.Value;
            query = query.Where(account => account.PlatformId == platformId);
        }

        if (!string.IsNullOrWhiteSpace(username))
            query = query.Where(account => account.Username.Contains(username));

        if (activeOnly)
            query = query.Where(account => account.Active);

        // Results are grouped by platform, then username, with Id as the final tie-breaker for
        // stable paging.
        query = query.OrderBy(account => account.PlatformId)
            .ThenBy(account => account.Username)
            .ThenBy(account => account.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Gets the active accounts available for a store, including those available to every store.
    /// </summary>
    public async Task<IList<SocialAccount>> GetActiveAccountsAsync(int storeId = 0)
    {
        var query = _accountRepository.Table.Where(account => account.Active);

        // The default storeId 0 returns active accounts of all stores, not just shared ones.
        if (storeId > 0)
            query = query.Where(account => account.StoreId == storeId || account.StoreId == 0);

        return await query.OrderBy(account => account.Id).ToListAsync();
    }

    /// <summary>
    /// Inserts an account.
    /// </summary>
    public async Task InsertAccountAsync(SocialAccount account)
    {
        ArgumentNullException.ThrowIfNull(account);

        await _accountRepository.InsertAsync(account);
    }

    /// <summary>
    /// Updates an account.
    /// </summary>
    public async Task UpdateAccountAsync(SocialAccount account)
    {
        ArgumentNullException.ThrowIfNull(account);

        await _accountRepository.UpdateAsync(account);
    }

    /// <summary>
    /// Deletes an account and its tokens.
    /// </summary>
    public async Task DeleteAccountAsync(SocialAccount account)
    {
        ArgumentNullException.ThrowIfNull(account);

        await _tokenRepository.DeleteAsync(token => token.SocialAccountId == account.Id);
        await _accountRepository.DeleteAsync(account);
    }

    /// <summary>
    /// Marks an account as the default for its platform in its store, clearing the flag on the others.
    /// </summary>
    public async Task SetDefaultForPlatformAsync(SocialAccount account)
    {
        ArgumentNullException.ThrowIfNull(account);

        // Only accounts with exactly the same StoreId are cleared; a shared account with StoreId 0
        // and a store-specific one can both stay default for the same platform.
        var current = await _accountRepository.Table
            .Where(other => other.StoreId == account.StoreId && other.PlatformId == account.PlatformId &&
                other.Id != account.Id && other.IsDefaultForPlatform)
            .ToListAsync();

        foreach (var previous in current)
        {
            previous.IsDefaultForPlatform = false;
        }

        // The batch update runs only when something changed, which avoids an empty repository
        // call.
        if (current.Count > 0)
            await _accountRepository.UpdateAsync(current);

        // The flag is set after the others are cleared, and the account is always saved even if it
        // was already default. The two updates run without a shared transaction in this code, so a
        // failure between them can leave no default.
        account.IsDefaultForPlatform = true;
        await _accountRepository.UpdateAsync(account);
    }

    #endregion
}

using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <summary>
/// Provides messaging-account management for the Instagram Automation plugin.
/// </summary>
public partial interface IInstagramAccountService
{
    /// <summary>
    /// Gets an account by identifier.
    /// </summary>
    Task<SocialAccount> GetAccountByIdAsync(int accountId);

    /// <summary>
    /// Gets the account that owns an Instagram account or page identifier, store-specific record first.
    /// </summary>
    Task<SocialAccount> GetByExternalIdAsync(int storeId, string externalId);

    /// <summary>
    /// Gets a paged list of accounts.
    /// </summary>
    Task<IPagedList<SocialAccount>> SearchAccountsAsync(int storeId = 0, SocialPlatform? platform = null,
        string username = null, bool activeOnly = false, int pageIndex = 0, int pageSize = int.MaxValue);

    /// <summary>
    /// Gets the active accounts available for a store, including those available to every store.
    /// </summary>
    Task<IList<SocialAccount>> GetActiveAccountsAsync(int storeId = 0);

    /// <summary>
    /// Inserts an account.
    /// </summary>
    Task InsertAccountAsync(SocialAccount account);

    /// <summary>
    /// Updates an account.
    /// </summary>
    Task UpdateAccountAsync(SocialAccount account);

    /// <summary>
    /// Deletes an account.
    /// </summary>
    Task DeleteAccountAsync(SocialAccount account);

    /// <summary>
    /// Marks an account as the default for its platform in its store, clearing the flag on the others.
    /// </summary>
    Task SetDefaultForPlatformAsync(SocialAccount account);
}

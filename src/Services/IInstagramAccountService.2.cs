using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <summary>Manages social accounts (Instagram / Facebook Pages).</summary>
public interface IInstagramAccountService
{
    Task<SocialAccount> GetAccountByIdAsync(int accountId);

    Task<SocialAccount> GetByExternalIdAsync(int storeId, string externalId);

    /// <summary>
    /// A store id of zero with the default page size lists all accounts in all stores.
    /// </summary>
    Task<IPagedList<SocialAccount>> SearchAccountsAsync(
        int storeId = 0,
        SocialPlatform? platform = null,
        string username = null,
        bool activeOnly = false,
        int pageIndex = 0,
        int pageSize = int.MaxValue);

    /// <summary>
    /// A store id of zero means accounts of every store.
    /// </summary>
    Task<IList<SocialAccount>> GetActiveAccountsAsync(int storeId = 0);

    Task InsertAccountAsync(SocialAccount account);

    Task UpdateAccountAsync(SocialAccount account);

    Task DeleteAccountAsync(SocialAccount account);

    /// <summary>
    /// Marks this account as its platform's default; other accounts of that platform are expected
    /// to lose the flag.
    /// </summary>
    Task SetDefaultForPlatformAsync(SocialAccount account);
}

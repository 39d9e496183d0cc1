/*
 * Stores one encrypted access token per social account and uses it for Graph calls. When several
 * rows exist, the newest row (highest Id) is read and updated. SaveTokenAsync encrypts the token
 * and inserts or updates that row. TestConnectionAsync and SubscribeWebhookFieldsAsync decrypt the
 * token and pass it to IMetaGraphService. RefreshIfExpiringAsync checks how long the token has
 * left, exchanges it when it is close to expiring, and writes the new one back through
 * SaveTokenAsync.
 */
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services.Graph;
using Nop.Services.Security;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <summary>
/// Instagram/Facebook connection and access token service.
/// </summary>
public class InstagramTokenService : IInstagramTokenService
{
    #region Fields

    private readonly IEncryptionService _encryptionService;
    private readonly IInstagramAccountService _accountService;
    private readonly IMetaGraphService _metaGraphService;
    private readonly IRepository<SocialToken> _tokenRepository;

    #endregion

    #region Ctor

    public InstagramTokenService(
        IEncryptionService encryptionService,
        IInstagramAccountService accountService,
        IMetaGraphService metaGraphService,
        IRepository<SocialToken> tokenRepository)
    {
        _encryptionService = encryptionService;
        _accountService = accountService;
        _metaGraphService = metaGraphService;
        _tokenRepository = tokenRepository;
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    public virtual async Task<SocialToken?> GetTokenByAccountIdAsync(int accountId)
    {
        // A non-positive id returns null without a query.
        if (accountId <= 0)
            return null;

        // The highest Id wins, and SaveTokenAsync updates that same row, so any older rows are
        // left untouched.
        return await _tokenRepository.Table
            .Where(token => token.SocialAccountId == accountId)
            .OrderByDescending(token => token.Id)
            .FirstOrDefaultAsync();
    }

    /// <inheritdoc />
    public virtual async Task<string?> GetDecryptedAccessTokenAsync(int accountId)
    {
        var token = await GetTokenByAccountIdAsync(accountId);

        // A missing row and empty cipher text both yield null, and callers treat null as having no
        // token.
        if (token is null || string.IsNullOrEmpty(token.AccessTokenEncrypted))
            return null;

        return _encryptionService.DecryptText(token.AccessTokenEncrypted);
    }

    /// <inheritdoc />
    public virtual async Task SaveTokenAsync(
        int accountId,
        int storeId,
        string accessToken,
        string tokenType = "bearer",
        DateTime? expiresAtUtc = null)
    {
        // A blank or whitespace-only token is rejected before anything is encrypted or stored.
        if (string.IsNullOrWhiteSpace(accessToken))
            throw new ArgumentException("The access token cannot be empty.", nameof(accessToken));

        //the access token is stored encrypted and never in clear text.
        var encrypted = _encryptionService.EncryptText(accessToken);

        // This is an upsert: a new row is created for the account only when none exists.
        var token = await GetTokenByAccountIdAsync(accountId);

        if (token is null)
        {
            token = new SocialToken
            {
                SocialAccountId = accountId,
                StoreId = storeId,
                AccessTokenEncrypted = encrypted,
                TokenType = tokenType,
                ExpiresAtUtc = expiresAtUtc,
                RefreshedOnUtc = DateTime.UtcNow
            };

            await _tokenRepository.InsertAsync(token);
        }
        else
        {
            // An existing row takes the given store id, which replaces the one stored before.
            token.StoreId = storeId;
            token.AccessTokenEncrypted = encrypted;
            token.TokenType = tokenType;
            token.ExpiresAtUtc = expiresAtUtc;
            token.RefreshedOnUtc = DateTime.UtcNow;

            await _tokenRepository.UpdateAsync(token);
        }
    }

    /// <inheritdoc />
    public virtual async Task<bool> RefreshIfExpiringAsync(int accountId, int thresholdDays = 10,
        string? graphApiVersion = null)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);

        // Only Instagram accounts are refreshed; missing or other-platform accounts return false.
        if (account is null || account.Platform != SocialPlatform.Instagram)
            return false;

        var token = await GetTokenByAccountIdAsync(accountId);

        if (token is null || string.IsNullOrEmpty(token.AccessTokenEncrypted))
            return false;

        //not close to expiring: nothing to do. The days left are compared with the threshold because
        //UtcNow.AddDays(thresholdDays) overflows for the manual refresh's int.MaxValue, which always refreshes.
        if (token.ExpiresAtUtc.HasValue && (token.ExpiresAtUtc.Value - DateTime.UtcNow).TotalDays > thresholdDays)
            return false;

        // This point is reached when no expiry is stored or the token is inside the threshold. For
        // example, with thresholdDays 10, a token with 12 days left returned false above, and one
        // with 8 days left is refreshed.
        var decryptedToken = _encryptionService.DecryptText(token.AccessTokenEncrypted);
        var refreshed = await _metaGraphService.RefreshLongLivedTokenAsync(decryptedToken, graphApiVersion);

        // An empty refresh result returns false and leaves the stored token as it was.
        if (string.IsNullOrEmpty(refreshed.AccessToken))
            return false;

        // For example, ExpiresInSeconds of 5184000 sets the expiry to now plus 60 days; zero or
        // less keeps the previous expiry.
        var expiresAtUtc = refreshed.ExpiresInSeconds > 0
            ? DateTime.UtcNow.AddSeconds(refreshed.ExpiresInSeconds)
            : token.ExpiresAtUtc;

        // The store id is kept, and the previous token type is used when the refresh returns none.
        await SaveTokenAsync(accountId, token.StoreId, refreshed.AccessToken,
            refreshed.TokenType ?? token.TokenType, expiresAtUtc);

        return true;
    }

    /// <inheritdoc />
    public virtual async Task<MetaConnectionResult> TestConnectionAsync(int accountId, string? graphApiVersion = null)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);

        // Failures here are returned as result objects rather than thrown.
        if (account is null)
            return new MetaConnectionResult { Success = false, ErrorMessage = "The account no longer exists." };

        var accessToken = await GetDecryptedAccessTokenAsync(accountId);

        if (string.IsNullOrEmpty(accessToken))
            return new MetaConnectionResult { Success = false, ErrorMessage = "The account has no stored token." };

        return await _metaGraphService.TestConnectionAsync(account.Platform, accessToken, graphApiVersion);
    }

    /// <inheritdoc />
    public virtual async Task<MetaSubscriptionResult> SubscribeWebhookFieldsAsync(int accountId,
        string? graphApiVersion = null)
    {
        var account = await _accountService.GetAccountByIdAsync(accountId);

        if (account is null)
            return new MetaSubscriptionResult { Success = false, ErrorMessage = "The account no longer exists." };

        var accessToken = await GetDecryptedAccessTokenAsync(accountId);

        if (string.IsNullOrEmpty(accessToken))
            return new MetaSubscriptionResult { Success = false, ErrorMessage = "The account has no stored token." };

        var result = await _metaGraphService.SubscribeAppToFieldsAsync(account.Platform, account.ExternalId,
            accessToken, graphApiVersion);

        // A failed subscription is returned as it is, without verification.
        if (!result.Success)
            return result;

        //report the fields Meta actually confirms, not just the request ack.
        var verification = await _metaGraphService.GetSubscribedFieldsAsync(account.Platform, account.ExternalId,
            accessToken, graphApiVersion);

        // The verification is reported only if it succeeded and listed at least one field;
        // otherwise the subscribe result is returned, so a failed check does not turn a successful
        // subscription into a failure.
        return verification.Success && verification.SubscribedFields.Count > 0 ? verification : result;
    }

    #endregion
}

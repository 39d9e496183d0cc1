/*
 * Handles stored access tokens: load the record or its decrypted value, save a new token, refresh
 * when expiring within a threshold, test the connection, and subscribe webhook fields. The last
 * three take an optional Graph API version.
 */
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services.Graph;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramTokenService
{
    Task<SocialToken> GetTokenByAccountIdAsync(int accountId);
    Task<string> GetDecryptedAccessTokenAsync(int accountId);

    /// <summary>
    /// Defaults to type "bearer" with no expiry.
    /// </summary>
    Task SaveTokenAsync(int accountId, int storeId, string accessToken, string tokenType = "bearer", DateTime? expiresAtUtc = null);

    /// <summary>
    /// The threshold defaults to 10 days.
    /// </summary>
    Task<bool> RefreshIfExpiringAsync(int accountId, int thresholdDays = 10, string graphApiVersion = null);

    Task<MetaConnectionResult> TestConnectionAsync(int accountId, string graphApiVersion = null);

    Task<MetaSubscriptionResult> SubscribeWebhookFieldsAsync(int accountId, string graphApiVersion = null);
}

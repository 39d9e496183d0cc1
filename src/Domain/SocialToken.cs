/*
 * Stores an account's access token in its encrypted form, with the token type, an optional expiry,
 * an optional refresh time, the owning account and the store.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

public class SocialToken : BaseEntity
{
    public string AccessTokenEncrypted { get; set; }

    public string TokenType { get; set; }

    public DateTime? ExpiresAtUtc { get; set; }

    /// <summary>
    /// The channel this token belongs to.
    /// </summary>
    public int SocialAccountId { get; set; }

    public DateTime? RefreshedOnUtc { get; set; }

    public int StoreId { get; set; }
}

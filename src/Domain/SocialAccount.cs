using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

/// <summary>
/// A connected social account/channel (a Facebook Page or Instagram Account) under a
/// nopCommerce store. Stores are tenants: every other plugin table is keyed by StoreId.
/// ExternalId is the platform's channel id (page_id/ig_user_id);
/// Username/Label are display only. A store can have multiple accounts per platform.
/// </summary>
public class SocialAccount : BaseEntity
{
    public int StoreId { get; set; }

    /// <summary>Social platform — see Domain.SocialPlatform.</summary>
    public int PlatformId { get; set; }

    public SocialPlatform Platform
    {
        get => (SocialPlatform)PlatformId;
        set => PlatformId = (int)value;
    }

    /// <summary>
    /// Unique only together with StoreId and PlatformId, so the same id may exist in another store
    /// or platform.
    /// </summary>
    public string ExternalId { get; set; }

    public string Username { get; set; }

    public string Label { get; set; }

    /// <summary>
    /// The single-default rule is not enforced by any index here; callers must keep it.
    /// </summary>
    public bool Active { get; set; }

    /// <summary>
    /// True for the default channel resolved when a DM has no recipient.id.
    /// Exactly one active default per StoreId + PlatformId.
    /// </summary>
    public bool IsDefaultForPlatform { get; set; }

    public DateTime CreatedOnUtc { get; set; }
}

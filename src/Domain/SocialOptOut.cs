using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

/// <summary>
/// User opt-out record per social account.
/// </summary>
public class SocialOptOut : BaseEntity
{
    /// <summary>
    /// Unique with FromUser: a second opt-out for the same user and account fails to insert.
    /// </summary>
    public int SocialAccountId { get; set; }

    public string FromUser { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public int StoreId { get; set; }
}

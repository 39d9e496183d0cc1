/*
 * Records when a sender last interacted with an account. The schema allows one row per account and
 * sender.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

public class InstagramMessageWindow : BaseEntity
{
    public string FromUser { get; set; }

    public int SocialAccountId { get; set; }

    public DateTime LastInteractionAtUtc { get; set; }

    public int StoreId { get; set; }
}

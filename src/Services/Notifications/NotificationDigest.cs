/*
 * Plain data carried from the dispatcher to each channel: store-wide reply counts, per-account
 * breakdowns and two flags derived from them.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

public class NotificationDigest
{
    public int StoreId { get; set; }
    public string StoreName { get; set; }
    public int PendingApprovalCount { get; set; }
    public int FailedReplyCount { get; set; }
    /// <summary>
    /// HasContent decides whether the dispatcher sends a digest at all; HasCritical, true only for
    /// failed replies, gates Telegram.
    /// </summary>
    public bool HasContent => PendingApprovalCount > 0 || FailedReplyCount > 0;
    public bool HasCritical => FailedReplyCount > 0;
    public IList<NotificationDigestAccount> Accounts { get; } = new List<NotificationDigestAccount>();
}

public class NotificationDigestAccount
{
    public int SocialAccountId { get; set; }
    public string Label { get; set; }
    public int PendingApprovalCount { get; set; }
    public int FailedReplyCount { get; set; }
}

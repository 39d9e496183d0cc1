using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

/// <summary>
/// Idempotency record for inbound messages read off the conversations API poll.
/// The unique index on (StoreId, SocialAccountId, MessageId) turns a message that
/// shows up in two overlapping polls, or also arrives by webhook, into an insert
/// that loses the uniqueness race.
/// </summary>
public class InstagramProcessedMessage : BaseEntity
{
    public int StoreId { get; set; }

    public int SocialAccountId { get; set; }

    /// <summary>Globally unique Meta message id (m_xxxxx…); the webhook-dedup key.</summary>
    public string MessageId { get; set; }

    /// <summary>
    /// Rows are only inserted as dedup markers; a failed insert on the unique index means the
    /// message was already handled.
    /// </summary>
    public DateTime ProcessedOnUtc { get; set; }
}

/*
 * Holds a sender's conversation with one account for a store, with an optional keyword, the
 * current step key, a status, the last interaction and expiry times, JSON context and poll and
 * flow-start stamps. The schema indexes it on account, sender and status.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

public class SocialConversation : BaseEntity
{
    public string FromUser { get; set; }

    public string FromUsername { get; set; }

    public int? KeywordId { get; set; }

    public string StepKey { get; set; }

    public int StatusId { get; set; }

    /// <summary>
    /// Typed view over StatusId. The cast does not check that the number is defined.
    /// </summary>
    public ConversationStatus Status
    {
        get => (ConversationStatus)StatusId;
        set => StatusId = (int)value;
    }

    public DateTime LastInteractionAtUtc { get; set; }

    public DateTime ExpiresAtUtc { get; set; }

    public string ContextJson { get; set; }

    /// <summary>
    /// Nullable because its column is added to existing tables without a value.
    /// </summary>
    public DateTime? LastPolledOnUtc { get; set; }

    public DateTime? FlowStartedOnUtc { get; set; }

    public int SocialAccountId { get; set; }

    public int StoreId { get; set; }
}

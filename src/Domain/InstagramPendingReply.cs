/*
 * Stores one queued reply to a commenter for a store. It holds the comment and sender ids, the
 * public and DM texts, the flow step and quick replies, a status with an attempt count and next
 * retry time, and the links to keyword, account and conversation. Telegram fields record the
 * operator notification.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

public class InstagramPendingReply : BaseEntity
{
    public string CommentId { get; set; }

    public string FromUser { get; set; }

    public string FromUserId { get; set; }

    public string FromUsername { get; set; }

    public string PublicReplyText { get; set; }

    public string DmText { get; set; }

    public string ResourceUrl { get; set; }

    public string StepKey { get; set; }

    public string QuickRepliesJson { get; set; }

    public int StatusId { get; set; }

    /// <summary>
    /// Typed view over StatusId, the column indexed with StoreId and NextRetryAtUtc. Nothing checks
    /// that the number is a defined PendingReplyStatus value.
    /// </summary>
    public PendingReplyStatus Status
    {
        get => (PendingReplyStatus)StatusId;
        set => StatusId = (int)value;
    }

    public int Attempts { get; set; }

    public DateTime? NextRetryAtUtc { get; set; }

    public string TraceId { get; set; }

    public int? KeywordId { get; set; }

    public int SocialAccountId { get; set; }

    public int ConversationId { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public int StoreId { get; set; }

    /// <summary>
    /// Telegram message id of the operator notification.
    /// </summary>
    public long? TelegramMessageId { get; set; }

    /// <summary>
    /// Chat id of the Telegram operator notification, kept alongside TelegramMessageId.
    /// </summary>
    public string TelegramChatId { get; set; }

    public DateTime? NotifiedAtUtc { get; set; }
}

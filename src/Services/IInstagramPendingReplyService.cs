/*
 * Manages queued replies: search, the approval queue, and replies ready to send at a
 * caller-supplied time. It also covers per-comment and per-user checks within a time window,
 * notification bookkeeping, approve, reject and retry by id, and superseding pending replies tied
 * to a conversation or a user.
 */
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramPendingReplyService
{
    Task<InstagramPendingReply> GetPendingReplyByIdAsync(int pendingReplyId);

    Task<IPagedList<InstagramPendingReply>> SearchPendingRepliesAsync(
        int storeId = 0,
        PendingReplyStatus? status = null,
        int? socialAccountId = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue);

    Task<IList<InstagramPendingReply>> GetPendingForApprovalAsync(int storeId);

    Task<IList<InstagramPendingReply>> GetReadyToSendAsync(int storeId, DateTime nowUtc);

    /// <summary>
    /// Checks by store and comment id whether a reply already exists for that comment.
    /// </summary>
    Task<bool> ExistsForCommentAsync(int storeId, string commentId);

    /// <summary>
    /// sinceUtc bounds the counting window, so the caller picks how far back activity counts.
    /// </summary>
    Task<int> CountActiveRepliesForUserAsync(int storeId, int socialAccountId, string fromUser, DateTime sinceUtc);

    Task<bool> ExistsActiveReplyForUserKeywordAsync(int storeId, int socialAccountId, string fromUser, int keywordId, DateTime sinceUtc);

    Task<int> CountPendingNotNotifiedAsync(int storeId);

    /// <summary>
    /// Takes the time to stamp from the caller and returns a count.
    /// </summary>
    Task<int> MarkPendingNotifiedAsync(int storeId, DateTime notifiedAtUtc);

    Task InsertPendingReplyAsync(InstagramPendingReply pendingReply);

    Task UpdatePendingReplyAsync(InstagramPendingReply pendingReply);

    Task DeletePendingReplyAsync(InstagramPendingReply pendingReply);

    /// <summary>
    /// Approve, reject and retry take only an id and return a bool.
    /// </summary>
    Task<bool> ApproveAsync(int pendingReplyId);

    Task<bool> RejectAsync(int pendingReplyId);

    Task<bool> RetryAsync(int pendingReplyId);

    Task<int> DeleteFailedAsync(int storeId);

    Task<int> SupersedePendingForConversationAsync(int conversationId);

    /// <summary>
    /// keepConversationId names the one conversation whose replies are left alone.
    /// </summary>
    Task<int> SupersedeStalePendingForUserAsync(int socialAccountId, string fromUser, int keepConversationId);
}

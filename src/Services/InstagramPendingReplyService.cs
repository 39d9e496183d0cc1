/*
 * Manages Instagram reply drafts in the database and moves them between statuses. Read methods
 * filter drafts by store, status, account, comment or user. Most status changes are single
 * set-based LinqToDB updates whose WHERE clause includes the expected current status, so a draft
 * only moves from the right state and the row count tells the caller whether the change applied.
 * The per-user count and the keyword check share BuildDeliverableQuery, so both use the same
 * status set and time window. The conversation table is read only to find a user's active
 * conversations when stale drafts are superseded.
 */
using LinqToDB;
using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <inheritdoc cref="IInstagramPendingReplyService"/>
public class InstagramPendingReplyService : IInstagramPendingReplyService
{
    #region Fields

    private readonly IRepository<InstagramPendingReply> _pendingReplyRepository;
    private readonly IRepository<SocialConversation> _conversationRepository;

    #endregion

    #region Ctor

    public InstagramPendingReplyService(
        IRepository<InstagramPendingReply> pendingReplyRepository,
        IRepository<SocialConversation> conversationRepository)
    {
        _pendingReplyRepository = pendingReplyRepository;
        _conversationRepository = conversationRepository;
    }

    #endregion

    #region Methods - Read

    /// <inheritdoc />
    public virtual async Task<InstagramPendingReply?> GetPendingReplyByIdAsync(int pendingReplyId)
        => await _pendingReplyRepository.GetByIdAsync(pendingReplyId, cache => default);

    /// <inheritdoc />
    public virtual async Task<IPagedList<InstagramPendingReply>> SearchPendingRepliesAsync(
        int storeId = 0,
        PendingReplyStatus? status = null,
        int? socialAccountId = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue)
    {
        // The query starts unfiltered, and each optional argument below narrows it.
        var query = _pendingReplyRepository.Table;

        // A storeId of 0 or less applies no store filter, so replies from every store are
        // returned.
        if (storeId > 0)
            query = query.Where(reply => reply.StoreId == storeId);

        if (status.HasValue)
        {
            // The enum is cast into a local so the filter compares the int StatusId column with a
            // plain captured value.
            var statusId = (int)status.Value;
            query = query.Where(reply => reply.StatusId == statusId);
        }

        if (socialAccountId.HasValue)
            query = query.Where(reply => reply.SocialAccountId == socialAccountId.Value);

        // Newest first; sorting by Id as well orders replies that share the same CreatedOnUtc,
        // which keeps paging stable.
        query = query.OrderByDescending(reply => reply.CreatedOnUtc).ThenByDescending(reply => reply.Id);

        // With the default pageSize of int.MaxValue, all matching rows come back in one page.
        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <inheritdoc />
    public virtual async Task<IList<InstagramPendingReply>> GetPendingForApprovalAsync(int storeId)
    {
        // Unlike the search, storeId is matched exactly here, so 0 only matches rows stored with
        // StoreId 0. Results are oldest first.
        var pendingId = (int)PendingReplyStatus.Pending;

        return await _pendingReplyRepository.Table
            .Where(reply => reply.StoreId == storeId && reply.StatusId == pendingId)
            .OrderBy(reply => reply.CreatedOnUtc)
            .ToListAsync();
    }

    /// <inheritdoc />
    public virtual async Task<IList<InstagramPendingReply>> GetReadyToSendAsync(int storeId, DateTime nowUtc)
    {
        var approvedId = (int)PendingReplyStatus.Approved;
        var retryingId = (int)PendingReplyStatus.Retrying;

        // Approved replies always qualify, but Retrying ones only when no retry time is set or it
        // has passed. For example, with NextRetryAtUtc at 10:05, a call with nowUtc 10:00 skips
        // the reply and a call at 10:05 includes it, because the comparison is <=.
        return await _pendingReplyRepository.Table
            .Where(reply => reply.StoreId == storeId
                            && (reply.StatusId == approvedId
                                || (reply.StatusId == retryingId
                                    && (!reply.NextRetryAtUtc.HasValue || reply.NextRetryAtUtc.Value <= nowUtc))))
            .OrderBy(reply => reply.CreatedOnUtc)
            .ToListAsync();
    }

    /// <inheritdoc />
    public virtual async Task<bool> ExistsForCommentAsync(int storeId, string commentId)
    {
        // A null or empty comment id returns false without querying, so such comments never match
        // an existing reply.
        if (string.IsNullOrEmpty(commentId))
            return false;

        return await _pendingReplyRepository.Table
            .AnyAsync(reply => reply.StoreId == storeId && reply.CommentId == commentId);
    }

    /// <inheritdoc />
    public virtual async Task<int> CountActiveRepliesForUserAsync(
        int storeId,
        int socialAccountId,
        string fromUser,
        DateTime sinceUtc)
    {
        // A missing user id counts as zero replies, which keeps any per-user limit from blocking.
        if (string.IsNullOrEmpty(fromUser))
            return 0;

        return await BuildDeliverableQuery(storeId, socialAccountId, fromUser, sinceUtc).CountAsync(null);
    }

    /// <inheritdoc />
    public virtual async Task<bool> ExistsActiveReplyForUserKeywordAsync(
        int storeId,
        int socialAccountId,
        string fromUser,
        int keywordId,
        DateTime sinceUtc)
    {
        if (string.IsNullOrEmpty(fromUser))
            return false;

        // True means the user already has a live reply for this keyword inside the window.
        return await BuildDeliverableQuery(storeId, socialAccountId, fromUser, sinceUtc)
            .AnyAsync(reply => reply.KeywordId == keywordId);
    }

    /// <inheritdoc />
    public virtual async Task<int> CountPendingNotNotifiedAsync(int storeId)
    {
        var pendingId = (int)PendingReplyStatus.Pending;

        // The filter matches the one in MarkPendingNotifiedAsync, so a count followed by a mark
        // covers the same kind of rows.
        return await _pendingReplyRepository.Table
            .Where(reply => reply.StoreId == storeId
                            && reply.StatusId == pendingId
                            && reply.NotifiedAtUtc == null)
            .CountAsync(null);
    }

    /// <inheritdoc />
    public virtual async Task<int> MarkPendingNotifiedAsync(int storeId, DateTime notifiedAtUtc)
    {
        var pendingId = (int)PendingReplyStatus.Pending;

        // This runs one UPDATE that stamps NotifiedAtUtc only on pending rows not yet stamped.
        // Rows that were already notified keep their first timestamp, and the returned count is
        // the number of rows matched at update time.
        return await _pendingReplyRepository.Table
            .Where(reply => reply.StoreId == storeId
                            && reply.StatusId == pendingId
                            && reply.NotifiedAtUtc == null)
            .Set(reply => reply.NotifiedAtUtc, notifiedAtUtc)
            .UpdateAsync();
    }

    #endregion

    #region Methods - Write

    /// <inheritdoc />
    public virtual async Task InsertPendingReplyAsync(InstagramPendingReply pendingReply)
    {
        // A null argument throws before the repository is touched; the update and delete below do
        // the same.
        ArgumentNullException.ThrowIfNull(pendingReply);

        await _pendingReplyRepository.InsertAsync(pendingReply);
    }

    /// <inheritdoc />
    public virtual async Task UpdatePendingReplyAsync(InstagramPendingReply pendingReply)
    {
        ArgumentNullException.ThrowIfNull(pendingReply);

        await _pendingReplyRepository.UpdateAsync(pendingReply);
    }

    /// <inheritdoc />
    public virtual async Task DeletePendingReplyAsync(InstagramPendingReply pendingReply)
    {
        ArgumentNullException.ThrowIfNull(pendingReply);

        await _pendingReplyRepository.DeleteAsync(pendingReply);
    }

    /// <inheritdoc />
    public virtual async Task<bool> ApproveAsync(int pendingReplyId)
    {
        // The update only changes a row that is still Pending. Comparing the count with 1 gives
        // true when this call made the change, and false when the id does not exist or the reply
        // has already been approved or rejected.
        var pendingId = (int)PendingReplyStatus.Pending;
        var approvedId = (int)PendingReplyStatus.Approved;

        // Besides the status, NextRetryAtUtc is reset to null on approval.
        return await _pendingReplyRepository.Table
            .Where(reply => reply.Id == pendingReplyId && reply.StatusId == pendingId)
            .Set(reply => reply.StatusId, approvedId)
            .Set(reply => reply.NextRetryAtUtc, (DateTime?)null)
            .UpdateAsync() == 1;
    }

    /// <inheritdoc />
    public virtual async Task<bool> RejectAsync(int pendingReplyId)
    {
        var pendingId = (int)PendingReplyStatus.Pending;
        var rejectedId = (int)PendingReplyStatus.Rejected;

        // This uses the same guard as approval: only a Pending row becomes Rejected, and false
        // means nothing changed.
        return await _pendingReplyRepository.Table
            .Where(reply => reply.Id == pendingReplyId && reply.StatusId == pendingId)
            .Set(reply => reply.StatusId, rejectedId)
            .UpdateAsync() == 1;
    }

    /// <inheritdoc />
    public virtual async Task<bool> RetryAsync(int pendingReplyId)
    {
        var failedId = (int)PendingReplyStatus.Failed;
        var retryingId = (int)PendingReplyStatus.Retrying;

        // Only a Failed reply is reset. Attempts go back to 0 and the retry time is cleared, so
        // GetReadyToSendAsync picks the reply up on its next call, whatever nowUtc is.
        return await _pendingReplyRepository.Table
            .Where(reply => reply.Id == pendingReplyId && reply.StatusId == failedId)
            .Set(reply => reply.StatusId, retryingId)
            .Set(reply => reply.Attempts, 0)
            .Set(reply => reply.NextRetryAtUtc, (DateTime?)null)
            .UpdateAsync() == 1;
    }

    /// <inheritdoc />
    public virtual async Task<int> DeleteFailedAsync(int storeId)
    {
        var failedId = (int)PendingReplyStatus.Failed;

        // A storeId of 0 deletes failed replies across all stores; the return value is the number
        // of rows deleted.
        return await _pendingReplyRepository.DeleteAsync(
            reply => (storeId == 0 || reply.StoreId == storeId) && reply.StatusId == failedId);
    }

    /// <inheritdoc />
    public virtual async Task<int> SupersedePendingForConversationAsync(int conversationId)
    {
        // Non-positive ids return 0 at once, so replies with no conversation (ConversationId 0)
        // are never superseded here.
        if (conversationId <= 0)
            return 0;

        var pendingId = (int)PendingReplyStatus.Pending;
        var supersededId = (int)PendingReplyStatus.Superseded;

        return await _pendingReplyRepository.Table
            .Where(reply => reply.ConversationId == conversationId && reply.StatusId == pendingId)
            .Set(reply => reply.StatusId, supersededId)
            .UpdateAsync();
    }

    /// <inheritdoc />
    public virtual async Task<int> SupersedeStalePendingForUserAsync(
        int socialAccountId,
        string fromUser,
        int keepConversationId)
    {
        if (string.IsNullOrEmpty(fromUser))
            return 0;

        var pendingId = (int)PendingReplyStatus.Pending;
        var supersededId = (int)PendingReplyStatus.Superseded;
        var activeId = (int)ConversationStatus.Active;

        // The ids of the user's active conversations are loaded first; the second query passes
        // them to Contains, which becomes an IN list in SQL.
        var activeConversationIds = await _conversationRepository.Table
            .Where(conversation => conversation.SocialAccountId == socialAccountId
                                   && conversation.FromUser == fromUser
                                   && conversation.StatusId == activeId)
            .Select(conversation => conversation.Id)
            .ToListAsync();

        // A pending reply is superseded only if it is linked to a conversation, is not in the kept
        // conversation, and is not in any active one. For example, with conversation 5 active, 7
        // closed and keep = 9, pending replies on 5, 7, 9 and 0 leave only the one on 7
        // superseded.
        return await _pendingReplyRepository.Table
            .Where(reply => reply.SocialAccountId == socialAccountId
                            && reply.FromUser == fromUser
                            && reply.StatusId == pendingId
                            && reply.ConversationId != 0
                            && reply.ConversationId != keepConversationId
                            && !activeConversationIds.Contains(reply.ConversationId))
            .Set(reply => reply.StatusId, supersededId)
            .UpdateAsync();
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Builds the query of deliverable (pending, approved, sent or retrying) replies for a user and a social account
    /// since a given UTC date, used by the per-user rate and frequency limits.
    /// </summary>
    /// <param name="storeId">Store identifier.</param>
    /// <param name="socialAccountId">Social account identifier.</param>
    /// <param name="fromUser">Commenter's external user id.</param>
    /// <param name="sinceUtc">Lower bound for the creation date.</param>
    /// <returns>Queryable of deliverable replies.</returns>
    private IQueryable<InstagramPendingReply> BuildDeliverableQuery(
        int storeId, int socialAccountId, string fromUser, DateTime sinceUtc)
    {
        // Rejected, Failed and Superseded rows are left out, so they never count toward the
        // limits. The date bound is inclusive: a reply created exactly at sinceUtc counts.
        var pendingId = (int)PendingReplyStatus.Pending;
        var approvedId = (int)PendingReplyStatus.Approved;
        var sentId = (int)PendingReplyStatus.Sent;
        var retryingId = (int)PendingReplyStatus.Retrying;

        return _pendingReplyRepository.Table
            .Where(reply => reply.StoreId == storeId
                            && reply.SocialAccountId == socialAccountId
                            && reply.FromUser == fromUser
                            && reply.CreatedOnUtc >= sinceUtc
                            && (reply.StatusId == pendingId
                                || reply.StatusId == approvedId
                                || reply.StatusId == sentId
                                || reply.StatusId == retryingId));
    }

    #endregion
}

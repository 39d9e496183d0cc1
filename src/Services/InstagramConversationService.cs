using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <summary>
/// Tracks conversation state (step, expiry, status) and, separately, a per-correspondent messaging
/// window keyed by account and sender.
/// </summary>
public class InstagramConversationService : IInstagramConversationService
{
    private readonly IRepository<SocialConversation> _conversationRepository;
    private readonly IRepository<InstagramMessageWindow> _messageWindowRepository;
    private readonly IRepository<InstagramPendingReply> _pendingReplyRepository;

    public InstagramConversationService(IRepository<SocialConversation> conversationRepository,
        IRepository<InstagramMessageWindow> messageWindowRepository,
        IRepository<InstagramPendingReply> pendingReplyRepository)
    {
        _conversationRepository = conversationRepository;
        _messageWindowRepository = messageWindowRepository;
        _pendingReplyRepository = pendingReplyRepository;
    }

    /// <summary>
    /// Gets a conversation by its identifier.
    /// </summary>
    /// <param name="conversationId">The conversation identifier.</param>
    /// <returns>The conversation; <c>null</c> when not found.</returns>
    public async Task<SocialConversation> GetConversationByIdAsync(int conversationId)
    {
        return await _conversationRepository.GetByIdAsync(conversationId, cache => default);
    }

    /// <summary>
    /// Gets the most recently updated active conversation with a correspondent on an account.
    /// </summary>
    /// <param name="socialAccountId">The social account identifier.</param>
    /// <param name="fromUser">The external id of the correspondent.</param>
    /// <returns>The conversation; <c>null</c> when there is none.</returns>
    public async Task<SocialConversation> GetActiveConversationAsync(int socialAccountId, string fromUser)
    {
        if (string.IsNullOrEmpty(fromUser))
            return null;

        var activeId = (int)ConversationStatus.Active;

        // Several active conversations can exist with one correspondent, so the most recently
        // touched one is returned.
        return await _conversationRepository.Table
            .Where(conversation => conversation.SocialAccountId == socialAccountId && conversation.FromUser == fromUser
                && conversation.StatusId == activeId)
            .OrderByDescending(conversation => conversation.LastInteractionAtUtc)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Counts the active conversations of one flow with a correspondent on an account.
    /// </summary>
    /// <param name="socialAccountId">The social account identifier.</param>
    /// <param name="fromUser">The external id of the correspondent.</param>
    /// <param name="keywordId">The flow (option target) identifier.</param>
    /// <returns>The number of active conversations the flow has with the correspondent.</returns>
    public async Task<int> CountActiveConversationsAsync(int socialAccountId, string fromUser, int keywordId)
    {
        if (string.IsNullOrEmpty(fromUser))
            return 0;

        var activeId = (int)ConversationStatus.Active;

        // Counts only conversations of the given flow; a null KeywordId never matches.
        return await _conversationRepository.Table.CountAsync(conversation => conversation.SocialAccountId == socialAccountId
            && conversation.FromUser == fromUser && conversation.StatusId == activeId && conversation.KeywordId == keywordId);
    }

    /// <summary>
    /// Opens a conversation at a step. Both the poll floor (<see cref="SocialConversation.LastPolledOnUtc"/>) and the flow start
    /// (<see cref="SocialConversation.FlowStartedOnUtc"/>) are set to the activation instant, so polling only picks up messages sent after it.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="socialAccountId">The social account identifier.</param>
    /// <param name="fromUser">The external id of the prospect.</param>
    /// <param name="fromUsername">The scoped username of the prospect.</param>
    /// <param name="keywordId">The triggering keyword identifier; <c>null</c> for message detections.</param>
    /// <param name="initialStepKey">The step awaiting the prospect's reply first.</param>
    /// <param name="windowHours">The activation time-to-live in hours.</param>
    /// <returns>The created conversation.</returns>
    public async Task<SocialConversation> StartConversationAsync(int storeId, int socialAccountId, string fromUser, string fromUsername,
        int? keywordId, string initialStepKey, int windowHours)
    {
        var now = DateTime.UtcNow;
        // A non-positive window falls back to 24 hours, for example 0 gives an expiry 24 hours
        // after now.
        var activationHours = windowHours > 0 ? windowHours : 24;

        var conversation = new SocialConversation
        {
            FromUser = fromUser,
            FromUsername = fromUsername,
            KeywordId = keywordId,
            StepKey = initialStepKey,
            Status = ConversationStatus.Active,
            LastInteractionAtUtc = now,
            ExpiresAtUtc = now.AddHours(activationHours),
            LastPolledOnUtc = now,
            FlowStartedOnUtc = now,
            SocialAccountId = socialAccountId,
            StoreId = storeId
        };

        await _conversationRepository.InsertAsync(conversation);

        return conversation;
    }

    /// <summary>
    /// Advances a conversation to its next step and refreshes its expiry.
    /// </summary>
    /// <param name="conversation">The conversation.</param>
    /// <param name="nextStepKey">The step awaiting the prospect's next reply.</param>
    /// <param name="windowHours">The activation time-to-live in hours.</param>
    /// <param name="contextJson">The result-providing steps' output map to persist; <c>null</c> keeps the stored map.</param>
    public async Task AdvanceAsync(SocialConversation conversation, string nextStepKey, int windowHours, string contextJson = null)
    {
        ArgumentNullException.ThrowIfNull(conversation);

        var now = DateTime.UtcNow;
        var hours = windowHours > 0 ? windowHours : 24;

        conversation.StepKey = nextStepKey;
        conversation.LastInteractionAtUtc = now;
        // Expiry always counts from this advance, not from the start, so an active prospect keeps
        // extending the conversation.
        conversation.ExpiresAtUtc = now.AddHours(hours);
        // A null context leaves the stored map untouched; an empty string replaces it.
        if (contextJson is not null)
            conversation.ContextJson = contextJson;

        await _conversationRepository.UpdateAsync(conversation);
    }

    /// <summary>
    /// Marks a conversation as completed.
    /// </summary>
    /// <param name="conversation">The conversation.</param>
    public async Task CompleteAsync(SocialConversation conversation)
    {
        ArgumentNullException.ThrowIfNull(conversation);

        conversation.Status = ConversationStatus.Completed;
        conversation.LastInteractionAtUtc = DateTime.UtcNow;

        await _conversationRepository.UpdateAsync(conversation);
    }

    /// <summary>
    /// Marks a conversation as opted out.
    /// </summary>
    /// <param name="conversation">The conversation.</param>
    public async Task MarkOptedOutAsync(SocialConversation conversation)
    {
        ArgumentNullException.ThrowIfNull(conversation);

        conversation.Status = ConversationStatus.OptedOut;
        conversation.LastInteractionAtUtc = DateTime.UtcNow;

        await _conversationRepository.UpdateAsync(conversation);
    }

    /// <summary>
    /// Expires active conversations whose activation time-to-live has elapsed.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="nowUtc">The current UTC time.</param>
    /// <returns>The number of conversations expired.</returns>
    public async Task<int> ExpireStaleAsync(int storeId, DateTime nowUtc)
    {
        var activeId = (int)ConversationStatus.Active;

        // The comparison is inclusive, so a conversation expiring exactly at nowUtc is expired.
        var stale = await _conversationRepository.Table
            .Where(conversation => conversation.StoreId == storeId && conversation.StatusId == activeId
                && conversation.ExpiresAtUtc <= nowUtc)
            .ToListAsync();

        if (stale.Count == 0)
            return 0;

        foreach (var conversation in stale)
            conversation.Status = ConversationStatus.Expired;

        // One batch update for all stale rows; nothing is written when the list is empty.
        await _conversationRepository.UpdateAsync(stale);

        return stale.Count;
    }

    /// <summary>
    /// Updates a conversation.
    /// </summary>
    /// <param name="conversation">The conversation.</param>
    public async Task UpdateConversationAsync(SocialConversation conversation)
    {
        ArgumentNullException.ThrowIfNull(conversation);

        await _conversationRepository.UpdateAsync(conversation);
    }

    /// <summary>
    /// Closes active conversations whose bound trial attempt aborted mid-run, so such a conversation does not stay active until its expiry.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <returns>The number of conversations expired.</returns>
    public async Task<int> CloseStuckTrialConversationsAsync(int storeId)
    {
        var activeId = (int)ConversationStatus.Active;
        var simulatedTrialId = (int)PendingReplyStatus.SimulatedTrial;
        var pendingId = (int)PendingReplyStatus.Pending;
        var approvedId = (int)PendingReplyStatus.Approved;
        var sentId = (int)PendingReplyStatus.Sent;

        var openConversations = await _conversationRepository.Table
            .Where(conversation => conversation.StoreId == storeId && conversation.StatusId == activeId)
            .ToListAsync();

        if (openConversations.Count == 0)
            return 0;

        var stuck = new List<SocialConversation>();

        foreach (var conversation in openConversations)
        {
            // Conversations without a flow or a correspondent cannot be matched to pending replies
            // and stay untouched.
            if (!conversation.KeywordId.HasValue || string.IsNullOrEmpty(conversation.FromUser))
                continue;

            var keywordId = conversation.KeywordId.Value;

            // This query is built once and executed twice, so each conversation costs two database
            // round trips.
            var replies = _pendingReplyRepository.Table.Where(reply => reply.StoreId == storeId
                && reply.SocialAccountId == conversation.SocialAccountId && reply.FromUser == conversation.FromUser
                && reply.KeywordId == keywordId);

            // Only conversations bound to a simulated trial are candidates; one still having a
            // pending, approved or sent reply is treated as progressing and kept active.
            if (!await replies.AnyAsync(reply => reply.StatusId == simulatedTrialId))
                continue;

            if (await replies.AnyAsync(reply => reply.StatusId == sentId || reply.StatusId == approvedId || reply.StatusId == pendingId))
                continue;

            conversation.Status = ConversationStatus.Expired;
            stuck.Add(conversation);
        }

        if (stuck.Count == 0)
            return 0;

        await _conversationRepository.UpdateAsync(stuck);

        return stuck.Count;
    }

    /// <summary>
    /// Gets all the currently active conversations of a store.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <returns>The active conversations.</returns>
    public async Task<IList<SocialConversation>> GetActiveConversationsAsync(int storeId)
    {
        var activeId = (int)ConversationStatus.Active;

        return await _conversationRepository.Table
            .Where(conversation => conversation.StoreId == storeId && conversation.StatusId == activeId)
            .ToListAsync();
    }

    /// <summary>
    /// Records an inbound interaction, refreshing the last-interacted instant of the social account / prospect conversation.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="socialAccountId">The social account identifier.</param>
    /// <param name="fromUser">The external id of the prospect.</param>
    /// <param name="interactionAtUtc">The interaction instant.</param>
    public async Task RecordInteractionAsync(int storeId, int socialAccountId, string fromUser, DateTime interactionAtUtc)
    {
        if (string.IsNullOrEmpty(fromUser))
            return;

        // The window is keyed by account and sender only; storeId is written on insert but not
        // used to look the row up.
        var window = await _messageWindowRepository.Table
            .FirstOrDefaultAsync(item => item.SocialAccountId == socialAccountId && item.FromUser == fromUser);

        if (window is null)
        {
            await _messageWindowRepository.InsertAsync(new InstagramMessageWindow
            {
                FromUser = fromUser,
                SocialAccountId = socialAccountId,
                LastInteractionAtUtc = interactionAtUtc,
                StoreId = storeId
            });

            return;
        }

        // Only a newer instant moves the window forward, so an out-of-order older interaction
        // cannot shorten it.
        if (interactionAtUtc > window.LastInteractionAtUtc)
        {
            window.LastInteractionAtUtc = interactionAtUtc;
            await _messageWindowRepository.UpdateAsync(window);
        }
    }

    /// <summary>
    /// Checks whether a conversation is within the configured window.
    /// </summary>
    /// <param name="socialAccountId">The social account identifier.</param>
    /// <param name="fromUser">The external id of the prospect.</param>
    /// <param name="windowHours">The window, in hours.</param>
    /// <returns><c>true</c> when a recent interaction exists within the window; otherwise <c>false</c>.</returns>
    public async Task<bool> IsWithinWindowAsync(int socialAccountId, string fromUser, int windowHours)
    {
        if (string.IsNullOrEmpty(fromUser))
            return false;

        var window = await _messageWindowRepository.Table
            .FirstOrDefaultAsync(item => item.SocialAccountId == socialAccountId && item.FromUser == fromUser);

        if (window is null)
            return false;

        // Zero or negative hours fall back to 24; with 24, an interaction at exactly now minus 24
        // hours still counts as inside.
        var hours = windowHours > 0 ? windowHours : 24;
        var threshold = DateTime.UtcNow.AddHours(-hours);

        return window.LastInteractionAtUtc >= threshold;
    }

    /// <summary>
    /// Closes windows that are older than the configured window.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <param name="windowHours">The window, in hours.</param>
    /// <param name="nowUtc">The current UTC time.</param>
    /// <returns>The number of windows closed.</returns>
    public async Task<int> CloseStaleWindowsAsync(int storeId, int windowHours, DateTime nowUtc)
    {
        var hours = windowHours > 0 ? windowHours : 24;
        // Strictly older than the threshold is deleted, matching the inclusive check in
        // IsWithinWindowAsync, so a row exactly on the boundary is kept.
        var threshold = nowUtc.AddHours(-hours);

        var stale = await _messageWindowRepository.Table
            .Where(window => window.StoreId == storeId && window.LastInteractionAtUtc < threshold)
            .ToListAsync();

        if (stale.Count == 0)
            return 0;

        // Stale windows are deleted rather than flagged, so a later interaction creates a fresh
        // row.
        await _messageWindowRepository.DeleteAsync(stale);

        return stale.Count;
    }
}

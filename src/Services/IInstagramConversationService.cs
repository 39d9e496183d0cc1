/*
 * Covers the conversation lifecycle between an account and a user: lookup, start, advance by step
 * key, complete, opt out, and expire or close stale ones. It also records each user's last
 * interaction so callers can ask whether a user is still inside a window measured in hours.
 */
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramConversationService
{
    Task<SocialConversation> GetConversationByIdAsync(int conversationId);

    Task<SocialConversation> GetActiveConversationAsync(int socialAccountId, string fromUser);

    Task<int> CountActiveConversationsAsync(int socialAccountId, string fromUser, int keywordId);

    /// <summary>
    /// keywordId is nullable, so a conversation can start without a keyword; windowHours is passed
    /// in rather than read from settings.
    /// </summary>
    Task<SocialConversation> StartConversationAsync(
        int storeId,
        int socialAccountId,
        string fromUser,
        string fromUsername,
        int? keywordId,
        string initialStepKey,
        int windowHours);

    /// <summary>
    /// contextJson defaults to null when the caller has no context to store.
    /// </summary>
    Task AdvanceAsync(
        SocialConversation conversation,
        string nextStepKey,
        int windowHours,
        string contextJson = null);

    Task CompleteAsync(SocialConversation conversation);

    Task MarkOptedOutAsync(SocialConversation conversation);

    /// <summary>
    /// The caller supplies the current time, so expiry is judged against that value rather than a
    /// clock read inside.
    /// </summary>
    Task<int> ExpireStaleAsync(int storeId, DateTime nowUtc);

    Task UpdateConversationAsync(SocialConversation conversation);

    Task<int> CloseStuckTrialConversationsAsync(int storeId);

    Task<IList<SocialConversation>> GetActiveConversationsAsync(int storeId);

    Task RecordInteractionAsync(int storeId, int socialAccountId, string fromUser, DateTime interactionAtUtc);

    Task<bool> IsWithinWindowAsync(int socialAccountId, string fromUser, int windowHours);

    Task<int> CloseStaleWindowsAsync(int storeId, int windowHours, DateTime nowUtc);
}

/*
 * Declares the Meta Graph API calls used for a given platform. They test a token, refresh it to a
 * long-lived one, subscribe an account to fields and read them back, and reply to comments. They
 * also send direct messages and private replies, with or without quick replies, and read recent
 * media and a conversation thread.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Graph;

public interface IMetaGraphService
{
    /// <summary>
    /// Each method receives its access token per call. Each also accepts an optional
    /// graphApiVersion, which is null when omitted.
    /// </summary>
    Task<MetaConnectionResult> TestConnectionAsync(SocialPlatform platform, string accessToken, string graphApiVersion = null);

    Task<MetaTokenResult> RefreshLongLivedTokenAsync(string accessToken, string graphApiVersion = null);

    Task<MetaSubscriptionResult> SubscribeAppToFieldsAsync(SocialPlatform platform, string accountExternalId, string accessToken, string graphApiVersion = null);

    Task<MetaSubscriptionResult> GetSubscribedFieldsAsync(SocialPlatform platform, string accountExternalId, string accessToken, string graphApiVersion = null);

    Task<string> ReplyToCommentAsync(SocialPlatform platform, string commentId, string message, string accessToken, string graphApiVersion = null);

    Task<string> SendDirectMessageAsync(SocialPlatform platform, string recipientId, string message, string accessToken, string graphApiVersion = null);

    /// <summary>
    /// Private replies take the account's igUserId and a commentId, whereas direct messages take a
    /// recipientId.
    /// </summary>
    Task<string> SendPrivateReplyAsync(SocialPlatform platform, string igUserId, string commentId, string message, string accessToken, string graphApiVersion = null);

    Task<string> SendDirectMessageWithQuickRepliesAsync(SocialPlatform platform, string recipientId, string message, IList<MetaQuickReply> quickReplies, string accessToken, string graphApiVersion = null);

    Task<string> SendPrivateReplyWithQuickRepliesAsync(SocialPlatform platform, string igUserId, string commentId, string message, IList<MetaQuickReply> quickReplies, string accessToken, string graphApiVersion = null);

    /// <summary>
    /// When omitted, limit here and messageLimit on the conversation call are both 25.
    /// </summary>
    Task<IList<GraphMediaItem>> GetRecentMediaAsync(SocialPlatform platform, string igUserId, string accessToken, string graphApiVersion = null, int limit = 25);

    Task<GraphConversationThread> GetConversationWithUserAsync(SocialPlatform platform, string igUserId, string fromUserIgsid, string accessToken, string graphApiVersion = null, int messageLimit = 25);
}

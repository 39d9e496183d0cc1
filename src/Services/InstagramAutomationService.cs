/*
 * Turns stored webhook events into queued replies, delivers those replies, and keeps
 * conversational flows moving. ProcessEventsAsync parses each event's raw JSON into comments and
 * direct messages. A comment that matches a keyword either queues one simple reply or opens a
 * conversation and queues its first flow step. A message advances the sender's active
 * conversation, nudges them after an unmatched answer, or closes the conversation. Every outbound
 * text is first stored as an InstagramPendingReply row, either Pending (awaiting Telegram or
 * dashboard approval) or Approved, and SendPendingAsync later delivers the rows that are ready.
 * ExpireConversationsAsync runs the silence re-ask sweep before it expires conversations and
 * purges the processed-message ledger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Plugin.Misc.InstagramAutomation.Services.Graph;
using Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Stores;

namespace Nop.Plugin.Misc.InstagramAutomation.Services
{
    /// <summary>
    /// Core orchestration: processes received events (keywords and flows), sends the public reply and
    /// the private DM, and runs the conversational flow engine.
    /// </summary>
    public class InstagramAutomationService : IInstagramAutomationService
    {
        /// <summary>
        /// Stage labels written with each event log entry, so log lines can be grouped by the event
        /// pass, the send pass or the silence re-ask sweep.
        /// </summary>
        private const string STEP_PROCESS_EVENTS = "process_events";
        private const string STEP_SEND_PENDING = "send_pending";
        private const string STEP_REASK = "flow_reask";

        /// <summary>
        /// Localization keys. The closing key is the last fallback in ResolveClosingTextAsync. The
        /// nudge template's "{hint}" placeholder is filled in BuildMismatchNudgeAsync, and the
        /// generic key is used when there is no hint or the template is blank.
        /// </summary>
        private const string DEFAULT_CLOSING_RESOURCE = "Plugins.Misc.InstagramAutomation.Flow.Reask.DefaultClosing";
        private const string MISMATCH_NUDGE_RESOURCE = "Plugins.Misc.InstagramAutomation.Flow.Mismatch.Nudge";
        private const string MISMATCH_NUDGE_GENERIC_RESOURCE = "Plugins.Misc.InstagramAutomation.Flow.Mismatch.NudgeGeneric";

        /// <summary>
        /// Serves twice: as the base of the doubling backoff in HandleSendFailureAsync (5, 10, 20 …
        /// minutes) and as the fixed deferral when the hourly per-account DM limit is reached.
        /// </summary>
        private const int RETRY_BACKOFF_BASE_MINUTES = 5;

        /// <summary>
        /// Injected collaborators, assigned once in the constructor and never reassigned; this
        /// service keeps no other per-instance state between calls.
        /// </summary>
        private readonly IFlowDefinitionParser _flowParser;
        private readonly IInstagramAccountService _accountService;
        private readonly IInstagramConversationService _conversationService;
        private readonly IInstagramEventService _eventService;
        private readonly IInstagramKeywordService _keywordService;
        private readonly IInstagramPendingReplyService _pendingReplyService;
        private readonly IInstagramProcessedMessageService _processedMessageService;
        private readonly IInstagramTokenService _tokenService;
        private readonly ILocalizationService _localizationService;
        private readonly IMetaGraphRateLimiter _rateLimiter;
        private readonly IMetaGraphService _metaGraphService;
        private readonly IOptOutService _optOutService;
        private readonly ISettingService _settingService;
        private readonly ISocialEventLogService _eventLogService;
        private readonly IStoreService _storeService;
        private readonly ITelegramNotificationService _telegramNotificationService;

        #region Construction

        /// <summary>
        /// Only stores each injected service in its readonly field; no lookups or I/O happen at
        /// construction.
        /// </summary>
        public InstagramAutomationService(
            IFlowDefinitionParser flowParser,
            IInstagramAccountService accountService,
            IInstagramConversationService conversationService,
            IInstagramEventService eventService,
            IInstagramKeywordService keywordService,
            IInstagramPendingReplyService pendingReplyService,
            IInstagramProcessedMessageService processedMessageService,
            IInstagramTokenService tokenService,
            ILocalizationService localizationService,
            IMetaGraphRateLimiter rateLimiter,
            IMetaGraphService metaGraphService,
            IOptOutService optOutService,
            ISettingService settingService,
            ISocialEventLogService eventLogService,
            IStoreService storeService,
            ITelegramNotificationService telegramNotificationService)
        {
            _flowParser = flowParser;
            _accountService = accountService;
            _conversationService = conversationService;
            _eventService = eventService;
            _keywordService = keywordService;
            _pendingReplyService = pendingReplyService;
            _processedMessageService = processedMessageService;
            _tokenService = tokenService;
            _localizationService = localizationService;
            _rateLimiter = rateLimiter;
            _metaGraphService = metaGraphService;
            _optOutService = optOutService;
            _settingService = settingService;
            _eventLogService = eventLogService;
            _storeService = storeService;
            _telegramNotificationService = telegramNotificationService;
        }

        #endregion

        #region Parsing helpers

        /// <summary>
        /// Holds the fields kept from one "comments" change in a webhook payload. CommentId is the
        /// dedup key checked by ExistsForCommentAsync and the target of public and private replies.
        /// </summary>
        private sealed class ParsedComment
        {
            public string CommentId { get; init; }
            public string FromUserId { get; init; }
            public string FromUsername { get; init; }
            public string Text { get; init; }
            public string PostId { get; init; }
        }

        /// <summary>
        /// Holds one inbound direct message. MessageId (the "mid") may be null, and
        /// ProcessMessagesAsync then skips ledger dedup for it.
        /// </summary>
        private sealed class ParsedMessage
        {
            public string MessageId { get; init; }
            public string SenderId { get; init; }
            public string Text { get; init; }
            public string QuickReplyPayload { get; init; }

            /// <summary>
            /// A quick-reply payload wins over the typed text, so a button tap is resolved on its
            /// payload. For example, payload "YES" with text "Yes please" yields "YES", while a
            /// typed message with no payload yields its text.
            /// </summary>
            public string Trigger => !string.IsNullOrWhiteSpace(QuickReplyPayload) ? QuickReplyPayload : Text;
        }

        /// <summary>
        /// Reads the root "changes" array and keeps the entries whose field is "comments". Blank
        /// input, a missing array or malformed JSON (the caught JsonException) all yield an empty
        /// list, so callers just see no comments.
        /// </summary>
        private static IList<ParsedComment> ExtractComments(string rawJson)
        {
            var comments = new List<ParsedComment>();
            if (string.IsNullOrWhiteSpace(rawJson))
                return comments;

            try
            {
                using var doc = JsonDocument.Parse(rawJson);
                var root = doc.RootElement;

                if (!root.TryGetProperty("changes", out var changes) || changes.ValueKind != JsonValueKind.Array)
                    return comments;

                foreach (var change in changes.EnumerateArray())
                {
                    // The field name is compared case-insensitively, so "Comments" also counts.
                    // Any other change kind in the same payload is ignored.
                    var field = change.TryGetProperty("field", out var fieldElement) ? fieldElement.GetString() : null;
                    if (!string.Equals(field, "comments", StringComparison.OrdinalIgnoreCase))
                        continue;

                    if (!change.TryGetProperty("value", out var value) || value.ValueKind != JsonValueKind.Object)
                        continue;

                    // A comment without an id is dropped because there would be nothing to dedup
                    // on and nothing to reply to.
                    var commentId = value.TryGetProperty("id", out var idElement) ? idElement.GetString() : null;
                    if (string.IsNullOrEmpty(commentId))
                        continue;

                    // The comment text is read from "text", or from "message" when "text" is
                    // absent. It stays null if neither exists, and MatchKeyword then receives
                    // null.
                    var text = value.TryGetProperty("text", out var textElement) ? textElement.GetString()
                        : value.TryGetProperty("message", out var msgElement) ? msgElement.GetString() : null;

                    string fromUserId = null;
                    string fromUsername = null;
                    if (value.TryGetProperty("from", out var fromElement) && fromElement.ValueKind == JsonValueKind.Object)
                    {
                        fromUserId = fromElement.TryGetProperty("id", out var fromId) ? fromId.GetString() : null;
                        // The display name comes from "username", then "name". When both are
                        // missing, the sender id is used further down.
                        fromUsername = fromElement.TryGetProperty("username", out var fromUser) ? fromUser.GetString()
                            : fromElement.TryGetProperty("name", out var fromName) ? fromName.GetString() : null;
                    }

                    string postId = null;
                    // The post id is taken from media.id first. The ??= below reads "post_id" only
                    // when the media object gave nothing. MatchKeyword receives this value with
                    // the text.
                    if (value.TryGetProperty("media", out var mediaElement) && mediaElement.ValueKind == JsonValueKind.Object)
                        postId = mediaElement.TryGetProperty("id", out var mediaId) ? mediaId.GetString() : null;

                    postId ??= value.TryGetProperty("post_id", out var postIdElement) ? postIdElement.GetString() : null;

                    comments.Add(new ParsedComment
                    {
                        CommentId = commentId,
                        FromUserId = fromUserId,
                        FromUsername = fromUsername ?? fromUserId,
                        Text = text,
                        PostId = postId
                    });
                }
            }
            catch (JsonException)
            {
                // Malformed payload: nothing usable to extract.
            }

            return comments;
        }

        /// <summary>
        /// Reads the root "messaging" array. Each entry needs a "message" object. Blank input, a
        /// missing array or malformed JSON yield an empty list.
        /// </summary>
        private static IList<ParsedMessage> ExtractMessages(string rawJson)
        {
            var messages = new List<ParsedMessage>();
            if (string.IsNullOrWhiteSpace(rawJson))
                return messages;

            try
            {
                using var doc = JsonDocument.Parse(rawJson);
                var root = doc.RootElement;

                if (!root.TryGetProperty("messaging", out var messaging) || messaging.ValueKind != JsonValueKind.Array)
                    return messages;

                foreach (var entry in messaging.EnumerateArray())
                {
                    if (!entry.TryGetProperty("message", out var message) || message.ValueKind != JsonValueKind.Object)
                        continue;

                    // Echo entries are messages sent by the account itself. Skipping them keeps
                    // the flow engine from answering its own outbound DMs.
                    if (message.TryGetProperty("is_echo", out var isEcho) && isEcho.ValueKind == JsonValueKind.True)
                        continue;

                    var senderId = entry.TryGetProperty("sender", out var sender) && sender.ValueKind == JsonValueKind.Object
                        && sender.TryGetProperty("id", out var senderIdElement)
                        ? senderIdElement.GetString()
                        : null;

                    // The mid, text and quick-reply payload are all optional. A message with only
                    // a payload, or only text, is still kept.
                    var messageId = message.TryGetProperty("mid", out var midElement) ? midElement.GetString() : null;
                    var text = message.TryGetProperty("text", out var textElement) ? textElement.GetString() : null;

                    string quickReplyPayload = null;
                    if (message.TryGetProperty("quick_reply", out var quickReply) && quickReply.ValueKind == JsonValueKind.Object)
                        quickReplyPayload = quickReply.TryGetProperty("payload", out var payload) ? payload.GetString() : null;

                    // The sender check comes after parsing. An entry without a sender id is
                    // dropped because conversations, opt-outs and the cooldown are all keyed on
                    // that id.
                    if (string.IsNullOrEmpty(senderId))
                        continue;

                    messages.Add(new ParsedMessage
                    {
                        MessageId = messageId,
                        SenderId = senderId,
                        Text = text,
                        QuickReplyPayload = quickReplyPayload
                    });
                }
            }
            catch (JsonException)
            {
                // Malformed payload: nothing usable to extract.
            }

            return messages;
        }

        #endregion

        #region Reply building

        /// <summary>
        /// Expects a JSON array of strings and returns one entry chosen uniformly with
        /// Random.Shared. For example, ["Thanks!","Check your DMs"] returns each about half the
        /// time. Blank input, an empty array or JSON null give null, so no public reply is posted.
        /// </summary>
        private static string PickPublicReplyVariant(string variantsJson)
        {
            if (string.IsNullOrWhiteSpace(variantsJson))
                return null;

            try
            {
                var variants = JsonSerializer.Deserialize<List<string>>(variantsJson);
                // The property pattern covers both a null result (the JSON literal null) and an
                // empty list in one test.
                if (variants is not { Count: > 0 })
                    return null;

                var index = Random.Shared.Next(variants.Count);
                return variants[index];
            }
            catch (JsonException)
            {
                // Not a variant array: reuse the text as-is.
                return variantsJson;
            }
        }

        /// <summary>
        /// Turns the step's "button" transitions that have a label into Meta quick replies, stored
        /// as JSON on the pending row and read back by DeserializeQuickReplies at send time. A
        /// missing payload falls back to the label, so tapping "Yes" sends "Yes" back as the
        /// trigger.
        /// </summary>
        private static string SerializeQuickReplies(FlowStep step)
        {
            if (step?.Transitions == null || step.Transitions.Count == 0)
                return null;

            var replies = step.Transitions
                .Where(transition => string.Equals(transition.Mode, "button", StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrWhiteSpace(transition.Label))
                .Select(transition => new MetaQuickReply
                {
                    Title = transition.Label,
                    Payload = string.IsNullOrWhiteSpace(transition.Payload) ? transition.Label : transition.Payload
                })
                .ToList();

            // Returns null rather than "[]" when no button qualifies. The send path then uses the
            // plain-text DM call instead of the quick-reply call.
            return replies.Count > 0 ? JsonSerializer.Serialize(replies) : null;
        }

        /// <summary>
        /// Returns null for blank or unparsable JSON. SendSingleAsync and DeliverDirectMessageAsync
        /// treat null and an empty list alike, as "no quick replies".
        /// </summary>
        private static IList<MetaQuickReply> DeserializeQuickReplies(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;

            try
            {
                return JsonSerializer.Deserialize<List<MetaQuickReply>>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Appends the step's resource URL to its text on a new line. For example, text "Here you
        /// go" plus a URL gives the text, a newline, then the URL. Empty text gives the URL alone,
        /// and a null step gives an empty string.
        /// </summary>
        private static string BuildStepBody(FlowStep step)
        {
            var body = step?.Text ?? string.Empty;

            if (!string.IsNullOrWhiteSpace(step?.ResourceUrl))
                body = string.IsNullOrWhiteSpace(body) ? step.ResourceUrl : body + "\n" + step.ResourceUrl;

            return body;
        }

        /// <summary>
        /// Queues a flow step as a pending reply (optionally auto-approved). A terminal step also
        /// completes the conversation once queued.
        /// </summary>
        /// <returns>True when the step was queued; false when suppressed (anti-flood cap reached).</returns>
        private async Task<bool> QueueFlowStepAsync(int storeId, InstagramAutomationSettings settings,
            SocialAccount account, SocialConversation conversation, FlowStep step, string commentId, string fromUserId,
            string fromUsername, string traceId, bool autoApprove)
        {
            // A cap of 0 or less turns the check off. With cap 3, a user who already has 3 active
            // replies in the window gets this step suppressed and false is returned, before
            // anything is inserted or the conversation is completed.
            var cap = settings.MaxFlowPendingPerUserPerWindow;
            if (cap > 0 && await CountQueuedRepliesForUserAsync(storeId, account.Id, fromUserId, settings.ConversationWindowHours) >= cap)
            {
                await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Warning, STEP_PROCESS_EVENTS,
                    $"Anti-flood cap reached for user '{fromUsername ?? fromUserId}'; flow step '{step.Key}' suppressed.",
                    socialAccountId: account.Id);
                return false;
            }

            // PublicReplyText and ResourceUrl are null because the public reply is queued
            // separately and the URL is already folded into DmText by BuildStepBody.
            var pending = new InstagramPendingReply
            {
                CommentId = commentId,
                FromUser = fromUserId,
                FromUserId = fromUserId,
                FromUsername = fromUsername,
                PublicReplyText = null,
                DmText = BuildStepBody(step),
                ResourceUrl = null,
                StepKey = step.Key,
                QuickRepliesJson = SerializeQuickReplies(step),
                Status = autoApprove ? PendingReplyStatus.Approved : PendingReplyStatus.Pending,
                Attempts = 0,
                TraceId = traceId,
                KeywordId = conversation.KeywordId,
                SocialAccountId = account.Id,
                // A terminal step completes the conversation below, so like a closing message it is
                // queued with ConversationId 0, or the send-time check would supersede it.
                ConversationId = step.IsTerminal ? 0 : conversation.Id,
                CreatedOnUtc = DateTime.UtcNow,
                StoreId = storeId
            };

            // The row is inserted before the approval request, so the Telegram request refers to a
            // stored reply. Auto-approved rows skip Telegram inside RequestTelegramApprovalAsync.
            await _pendingReplyService.InsertPendingReplyAsync(pending);
            await RequestTelegramApprovalAsync(pending);

            // Completion happens only after the terminal step is queued. The ConversationId of 0
            // set above keeps that final row from being superseded at send time.
            if (step.IsTerminal)
                await _conversationService.CompleteAsync(conversation);

            return true;
        }

        /// <summary>
        /// Sends the Telegram approval request for a freshly queued pending reply that awaits
        /// manual approval. Rows in any other status are skipped. A request failure is logged as
        /// a warning and never thrown: the normal dashboard path keeps working regardless of the chat.
        /// </summary>
        /// <param name="pendingReply">The queued reply awaiting a human decision.</param>
        private async Task RequestTelegramApprovalAsync(InstagramPendingReply pendingReply)
        {
            // Only Pending rows need a human decision. Approved rows (auto-approve) return here
            // without any Telegram traffic.
            if (pendingReply.Status != PendingReplyStatus.Pending)
                return;

            try
            {
                await _telegramNotificationService.SendApprovalRequestAsync(pendingReply);
            }
            catch (Exception ex)
            {
                await _eventLogService.LogAsync(pendingReply.StoreId, pendingReply.TraceId, SocialEventLogLevel.Warning,
                    "telegram_approval", $"The Telegram approval request for reply {pendingReply.Id} could not be sent: {ex.Message}.",
                    socialAccountId: pendingReply.SocialAccountId);
            }
        }

        /// <summary>
        /// Counts queued/sent replies addressed at one Instagram user within the conversation
        /// window, across all keywords.
        /// </summary>
        private async Task<int> CountQueuedRepliesForUserAsync(int storeId, int socialAccountId,
            string fromUserId, int windowHours)
        {
            // The window never drops below one hour. Settings of 0 or -5 both count replies from
            // the last hour; 24 counts the last day.
            var since = DateTime.UtcNow.AddHours(-Math.Max(1, windowHours));
            // The count covers every keyword and conversation for this user, which makes the cap a
            // per-user limit and not a per-flow one.
            return await _pendingReplyService.CountActiveRepliesForUserAsync(storeId, socialAccountId, fromUserId, since);
        }

        /// <summary>
        /// Queues a plain direct message for an existing conversation (e.g. a re-ask, a mismatch
        /// nudge or a free-form closing).
        /// </summary>
        /// <returns>True when queued; false when the text is empty or suppressed by the anti-flood cap.</returns>
        private async Task<bool> QueuePlainDmAsync(int storeId, InstagramAutomationSettings settings,
            SocialAccount account, SocialConversation conversation, string text, string traceId, bool autoApprove,
            bool isClosingMessage = false)
        {
            // Blank text returns false without a log line. CloseWithClosingTextAsync only calls
            // this with non-blank text, so a blank closing text never blocks a close.
            if (string.IsNullOrWhiteSpace(text))
                return false;

            var cap = settings.MaxFlowPendingPerUserPerWindow;
            // The cap is keyed on the conversation's FromUser, the same id that comment rows store
            // in FromUserId.
            if (cap > 0 && await CountQueuedRepliesForUserAsync(storeId, account.Id, conversation.FromUser, settings.ConversationWindowHours) >= cap)
            {
                await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Warning, STEP_REASK,
                    $"Anti-flood cap reached for conversation {conversation.Id}; message suppressed.", socialAccountId: account.Id);
                return false;
            }

            var pending = new InstagramPendingReply
            {
                CommentId = null,
                FromUser = conversation.FromUser,
                FromUserId = conversation.FromUser,
                FromUsername = conversation.FromUsername,
                PublicReplyText = null,
                DmText = text,
                ResourceUrl = null,
                StepKey = conversation.StepKey,
                QuickRepliesJson = null,
                Status = autoApprove ? PendingReplyStatus.Approved : PendingReplyStatus.Pending,
                Attempts = 0,
                TraceId = traceId,
                KeywordId = conversation.KeywordId,
                SocialAccountId = account.Id,
                ConversationId = isClosingMessage ? 0 : conversation.Id,
                CreatedOnUtc = DateTime.UtcNow,
                StoreId = storeId
            };

            await _pendingReplyService.InsertPendingReplyAsync(pending);
            await RequestTelegramApprovalAsync(pending);
            return true;
        }

        /// <summary>
        /// Sends the configured (or default) closing text and completes the conversation.
        /// </summary>
        /// <returns>True when the conversation was closed; false when the closing message was suppressed by the anti-flood cap.</returns>
        private async Task<bool> CloseWithClosingTextAsync(int storeId, InstagramAutomationSettings settings,
            SocialAccount account, SocialConversation conversation, FlowStep currentStep, string traceId, bool autoApprove)
        {
            // Resolves the closing text in order: the step's own re-ask closing text, the store
            // setting, then the localized default. If all three are blank, the conversation is
            // closed with no message.
            var closingText = await ResolveClosingTextAsync(settings, currentStep);
            if (!string.IsNullOrWhiteSpace(closingText))
            {
                var queued = await QueuePlainDmAsync(storeId, settings, account, conversation, closingText, traceId, autoApprove, isClosingMessage: true);
                // Returning before completion keeps the conversation Active, so the caller can
                // retry the close on the next reply or sweep.
                if (!queued)
                    return false;
            }

            // Earlier rows still queued for this conversation are superseded before completion.
            // The closing row was queued with ConversationId 0, so it is not tied to this
            // conversation id.
            await _pendingReplyService.SupersedePendingForConversationAsync(conversation.Id);
            await _conversationService.CompleteAsync(conversation);
            return true;
        }

        private async Task<string> ResolveClosingTextAsync(InstagramAutomationSettings settings, FlowStep step)
        {
            if (!string.IsNullOrWhiteSpace(step?.Reask?.ClosingText))
                return step.Reask.ClosingText;

            if (!string.IsNullOrWhiteSpace(settings.FlowDefaultClosingText))
                return settings.FlowDefaultClosingText;

            return await _localizationService.GetResourceAsync(DEFAULT_CLOSING_RESOURCE);
        }

        #endregion

        #region IInstagramAutomationService

        /// <inheritdoc />
        public async Task ProcessEventsAsync(int storeId)
        {
            // Settings are loaded once per pass and shared by every event in it.
            var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
            var events = await _eventService.GetReceivedEventsAsync(storeId);

            foreach (var instagramEvent in events)
            {
                // Each event has its own try block. A failure marks only that event Failed and
                // logs it, and the loop moves on. An event skipped for lack of an active account
                // returns normally and is stored as Processed.
                try
                {
                    await ProcessSingleEventAsync(storeId, settings, instagramEvent);

                    instagramEvent.StatusId = (int)InstagramEventStatus.Processed;
                    instagramEvent.ProcessedOnUtc = DateTime.UtcNow;
                    await _eventService.UpdateEventAsync(instagramEvent);
                }
                catch (Exception ex)
                {
                    instagramEvent.StatusId = (int)InstagramEventStatus.Failed;
                    instagramEvent.ProcessedOnUtc = DateTime.UtcNow;
                    await _eventService.UpdateEventAsync(instagramEvent);

                    await _eventLogService.LogAsync(storeId, instagramEvent.TraceId, SocialEventLogLevel.Error,
                        STEP_PROCESS_EVENTS, $"Failed to process event '{instagramEvent.EventId}': {ex.Message}.",
                        null, instagramEvent.SocialAccountId, (int)InstagramEventStatus.Failed);
                }
            }
        }

        private async Task ProcessSingleEventAsync(int storeId, InstagramAutomationSettings settings, InstagramEvent instagramEvent)
        {
            // Events without a SocialAccountId are never looked up and fall straight into the skip
            // branch below.
            var account = instagramEvent.SocialAccountId.HasValue
                ? await _accountService.GetAccountByIdAsync(instagramEvent.SocialAccountId.Value)
                : null;

            if (account == null || !account.Active)
            {
                await _eventLogService.LogAsync(storeId, instagramEvent.TraceId, SocialEventLogLevel.Info,
                    STEP_PROCESS_EVENTS, $"Event '{instagramEvent.EventId}' has no active account; skipped.",
                    null, instagramEvent.SocialAccountId, (int)InstagramEventStatus.Ignored);
                return;
            }

            // Comments are handled before messages. Both parsers read the same RawJson, and a
            // payload shape that has neither part produces no work.
            await ProcessCommentsAsync(storeId, settings, instagramEvent, account);
            await ProcessMessagesAsync(storeId, settings, instagramEvent, account);
        }

        private async Task ProcessCommentsAsync(int storeId, InstagramAutomationSettings settings,
            InstagramEvent instagramEvent, SocialAccount account)
        {
            var comments = ExtractComments(instagramEvent.RawJson);
            if (comments.Count == 0)
                return;

            // The active keywords are loaded once per event, filtered by the account's platform
            // and id, and reused for every comment in it.
            var keywords = await _keywordService.GetActiveKeywordsAsync(storeId, account.Platform, account.Id);

            foreach (var comment in comments)
            {
                var fromUserId = comment.FromUserId;
                var fromUsername = comment.FromUsername;

                // Never react to the store's own comments.
                if (!string.IsNullOrEmpty(account.ExternalId)
                    && string.Equals(comment.FromUserId, account.ExternalId, StringComparison.Ordinal))
                    continue;

                // The sender id is required. It is the DM recipient and the key for opt-out,
                // conversation lookup and the anti-flood count.
                if (string.IsNullOrEmpty(fromUserId))
                {
                    await _eventLogService.LogAsync(storeId, instagramEvent.TraceId, SocialEventLogLevel.Warning,
                        STEP_PROCESS_EVENTS, $"Comment '{comment.CommentId}' carries no sender id (IGSID); skipped.",
                        socialAccountId: account.Id);
                    continue;
                }

                // A comment that already has any pending-reply row is skipped, so a webhook retry
                // of the same comment queues nothing new.
                var duplicate = await _pendingReplyService.ExistsForCommentAsync(storeId, comment.CommentId);
                if (duplicate)
                    continue;

                // Comments that match no keyword are ignored without a log line.
                var keyword = _keywordService.MatchKeyword(keywords, comment.Text, comment.PostId);
                if (keyword == null)
                    continue;

                // The opt-out check comes after matching, so suppression is logged only for
                // comments that would otherwise have been answered.
                if (await _optOutService.IsOptedOutAsync(account.Id, fromUserId))
                {
                    await _eventLogService.LogAsync(storeId, instagramEvent.TraceId, SocialEventLogLevel.Info,
                        STEP_PROCESS_EVENTS, $"User opted out; reply for comment '{comment.CommentId}' suppressed.",
                        socialAccountId: account.Id);
                    continue;
                }

                // Either the keyword's flag or the store-wide default enables auto-approval.
                // Approved rows go out without a Telegram approval request.
                var autoApprove = keyword.AutoApprove || settings.AutoApproveByDefault;

                // A keyword without a parseable flow falls back to the single-row simple reply.
                var flow = _flowParser.Parse(keyword.DmFlowJson);
                if (flow != null)
                {
                    await StartFlowFromCommentAsync(storeId, settings, account, keyword, flow, comment, fromUserId,
                        fromUsername, instagramEvent.TraceId, autoApprove);
                }
                else
                {
                    await QueueSimpleReplyAsync(storeId, settings, account, keyword, comment, fromUserId, fromUsername,
                        instagramEvent.TraceId, autoApprove);
                }
            }
        }

        private async Task StartFlowFromCommentAsync(int storeId, InstagramAutomationSettings settings,
            SocialAccount account, InstagramKeyword keyword, FlowDefinition flow, ParsedComment comment,
            string fromUserId, string fromUsername, string traceId, bool autoApprove)
        {
            // Only one active conversation per user and keyword is allowed. A second matching
            // comment while one is open queues nothing at all, not even a public reply.
            var activeConversations = await _conversationService.CountActiveConversationsAsync(account.Id, fromUserId, keyword.Id);
            if (activeConversations > 0)
            {
                await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Info, STEP_PROCESS_EVENTS,
                    $"A conversation for keyword {keyword.Id} is already active with user '{fromUsername ?? fromUserId}'; not starting another.",
                    socialAccountId: account.Id);
                return;
            }

            // A flow with no start step is handled as if there were no flow, and the keyword's
            // simple reply is queued instead.
            var startStep = _flowParser.GetStartStep(flow);
            if (startStep == null)
            {
                await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Warning, STEP_PROCESS_EVENTS,
                    $"Keyword {keyword.Id} has a flow without a start step; falling back to a simple reply.",
                    socialAccountId: account.Id);
                await QueueSimpleReplyAsync(storeId, settings, account, keyword, comment, fromUserId, fromUsername,
                    traceId, autoApprove);
                return;
            }

            // Open the conversation first, so a suppressed public reply below can never orphan a
            // half-started conversation on an emitter that passed its duplicate check. Opening one
            // is itself a strong per-user trigger, so every older pending reply addressed to this
            // user (e.g. a flow from a MORE RECENT comment still parked in Telegram approval) is
            // superseded here: its opener is already public, and its stale DM must never land on
            // top of this freshly opened conversation.
            var conversation = await _conversationService.StartConversationAsync(storeId, account.Id, fromUserId,
                fromUsername, keyword.Id, startStep.Key, settings.ConversationWindowHours);

            // The new conversation's own id is passed so the supersede pass spares rows that
            // belong to it.
            var superseded = await _pendingReplyService.SupersedeStalePendingForUserAsync(account.Id, fromUserId, conversation.Id);
            if (superseded > 0)
            {
                await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Info, STEP_PROCESS_EVENTS,
                    $"Superseded {superseded} stale pending repl(ies) for user '{fromUsername ?? fromUserId}' on a new conversation.",
                    socialAccountId: account.Id);
            }

            // Public reply to the comment, once per emitter (the comment never reaches the flow again).
            var publicReplyText = PickPublicReplyVariant(keyword.PublicReplyVariantsJson);
            // A blank variant list means no public reply row. The DM flow still starts below.
            if (!string.IsNullOrWhiteSpace(publicReplyText))
            {
                // This row carries only the public reply (DmText is null), so SendSingleAsync
                // posts the comment reply and then marks it Sent without sending a DM.
                // ConversationId 0 keeps it from being superseded if the conversation closes
                // first.
                var publicReplyPending = new InstagramPendingReply
                {
                    CommentId = comment.CommentId,
                    FromUser = fromUserId,
                    FromUserId = fromUserId,
                    FromUsername = fromUsername,
                    PublicReplyText = publicReplyText,
                    DmText = null,
                    Status = autoApprove ? PendingReplyStatus.Approved : PendingReplyStatus.Pending,
                    Attempts = 0,
                    TraceId = traceId,
                    KeywordId = keyword.Id,
                    SocialAccountId = account.Id,
                    ConversationId = 0,
                    CreatedOnUtc = DateTime.UtcNow,
                    StoreId = storeId
                };

                await _pendingReplyService.InsertPendingReplyAsync(publicReplyPending);
                await RequestTelegramApprovalAsync(publicReplyPending);
            }

            // The start step row carries the comment id, so DeliverDirectMessageAsync can send it
            // through the private-reply channel when no messaging window is open.
            await QueueFlowStepAsync(storeId, settings, account, conversation, startStep, comment.CommentId,
                fromUserId, fromUsername, traceId, autoApprove);

            await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Info, STEP_PROCESS_EVENTS,
                $"Started flow conversation {conversation.Id} (keyword {keyword.Id}) for comment '{comment.CommentId}'.",
                new { keyword.Id, StepKey = startStep.Key, AutoApprove = autoApprove },
                socialAccountId: account.Id);
        }

        /// <summary>
        /// One row carries the public reply, the DM text and the resource URL together. The URL is
        /// appended to the DM at send time.
        /// </summary>
        private async Task QueueSimpleReplyAsync(int storeId, InstagramAutomationSettings settings,
            SocialAccount account, InstagramKeyword keyword, ParsedComment comment, string fromUserId, string fromUsername,
            string traceId, bool autoApprove)
        {
            // Uses the same one-hour floor as CountQueuedRepliesForUserAsync. For example, a
            // 48-hour window blocks a repeat reply for the same keyword and user for two days.
            var since = DateTime.UtcNow.AddHours(-Math.Max(1, settings.ConversationWindowHours));
            var alreadyReplied = await _pendingReplyService.ExistsActiveReplyForUserKeywordAsync(storeId, account.Id,
                fromUserId, keyword.Id, since);
            if (alreadyReplied)
            {
                await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Info, STEP_PROCESS_EVENTS,
                    $"Duplicate ignored: a reply for keyword {keyword.Id} is already queued for user '{fromUsername ?? fromUserId}' in the window.",
                    new { keyword.Id }, account.Id);
                return;
            }

            // The per-user cap is checked after the keyword dedup, so a duplicate is logged as a
            // duplicate and not as flooding.
            var cap = settings.MaxFlowPendingPerUserPerWindow;
            if (cap > 0 && await CountQueuedRepliesForUserAsync(storeId, account.Id, fromUserId, settings.ConversationWindowHours) >= cap)
            {
                await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Warning, STEP_PROCESS_EVENTS,
                    $"Anti-flood cap reached for user '{fromUsername ?? fromUserId}'; simple reply for comment '{comment.CommentId}' suppressed.",
                    socialAccountId: account.Id);
                return;
            }

            var pending = new InstagramPendingReply
            {
                CommentId = comment.CommentId,
                FromUser = fromUserId,
                FromUserId = fromUserId,
                FromUsername = fromUsername,
                PublicReplyText = PickPublicReplyVariant(keyword.PublicReplyVariantsJson),
                DmText = keyword.DmText,
                ResourceUrl = keyword.ResourceUrl,
                Status = autoApprove ? PendingReplyStatus.Approved : PendingReplyStatus.Pending,
                Attempts = 0,
                TraceId = traceId,
                KeywordId = keyword.Id,
                SocialAccountId = account.Id,
                CreatedOnUtc = DateTime.UtcNow,
                StoreId = storeId
            };

            await _pendingReplyService.InsertPendingReplyAsync(pending);
            await RequestTelegramApprovalAsync(pending);
            await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Info, STEP_PROCESS_EVENTS,
                $"Queued {(autoApprove ? "auto-approved" : "pending")} reply for comment '{comment.CommentId}'.", new
                {
                    KeywordId = keyword.Id,
                    AutoApprove = autoApprove
                }, account.Id);
        }

        /// <summary>
        /// Inbound DMs only drive existing conversations; a message from a user with no active
        /// conversation is recorded and then ignored.
        /// </summary>
        private async Task ProcessMessagesAsync(int storeId, InstagramAutomationSettings settings,
            InstagramEvent instagramEvent, SocialAccount account)
        {
            var messages = ExtractMessages(instagramEvent.RawJson);
            if (messages.Count == 0)
                return;

            foreach (var message in messages)
            {
                var fromUserId = message.SenderId;

                // Never react to the store's own messages.
                if (!string.IsNullOrEmpty(account.ExternalId)
                    && string.Equals(message.SenderId, account.ExternalId, StringComparison.Ordinal))
                    continue;

                // Duplicate webhook retries of an already-processed message are dropped first.
                if (!string.IsNullOrEmpty(message.MessageId)
                    && await _processedMessageService.HasProcessedAsync(storeId, account.Id, message.MessageId))
                    continue;

                // Without a mid there is nothing to dedup on, so such a message is processed on
                // every delivery of the payload.
                if (string.IsNullOrEmpty(message.MessageId))
                {
                    await _eventLogService.LogAsync(storeId, instagramEvent.TraceId, SocialEventLogLevel.Debug,
                        STEP_PROCESS_EVENTS, "An inbound message carried no id (mid); processing it without ledger dedup.",
                        socialAccountId: account.Id);
                }

                // The interaction is recorded for every message that passes dedup, including
                // opt-outs and messages from users with no active conversation.
                await _conversationService.RecordInteractionAsync(storeId, account.Id, fromUserId, DateTime.UtcNow);

                // The opt-out text test runs before the stored opt-out check, so a user who sends
                // the keyword again is handled again rather than ignored.
                if (_optOutService.IsOptOutText(message.Text, settings.OptOutKeywords))
                {
                    await HandleOptOutAsync(storeId, account, fromUserId, instagramEvent.TraceId);
                    continue;
                }

                if (await _optOutService.IsOptedOutAsync(account.Id, fromUserId))
                    continue;

                // Only one active conversation is looked up per user here, whatever keyword it
                // belongs to.
                var conversation = await _conversationService.GetActiveConversationAsync(account.Id, fromUserId);
                if (conversation == null)
                    continue;

                // If advancing throws, the ledger mark below is skipped and the exception fails
                // the whole event in ProcessEventsAsync.
                await AdvanceConversationAsync(storeId, settings, account, conversation, message, instagramEvent.TraceId);

                // Because of the continue statements above, only messages that reach
                // AdvanceConversationAsync are written to the processed ledger.
                if (!string.IsNullOrEmpty(message.MessageId))
                    await _processedMessageService.MarkProcessedAsync(storeId, account.Id, message.MessageId);
            }
        }

        /// <summary>
        /// Resolves an incoming message against the conversation's current step and either advances,
        /// nudges on a mismatch or closes the conversation.
        /// </summary>
        private async Task AdvanceConversationAsync(int storeId, InstagramAutomationSettings settings,
            SocialAccount account, SocialConversation conversation, ParsedMessage message, string traceId)
        {
            // If the keyword or its flow is gone, the conversation is completed with no message
            // and the reply is dropped.
            var keyword = conversation.KeywordId.HasValue ? await _keywordService.GetKeywordByIdAsync(conversation.KeywordId.Value) : null;
            var flow = _flowParser.Parse(keyword?.DmFlowJson);
            if (flow == null)
            {
                await _conversationService.CompleteAsync(conversation);
                return;
            }

            var autoApprove = keyword?.AutoApprove == true || settings.AutoApproveByDefault;
            // The trigger (payload or text) is resolved against the conversation's current step
            // key.
            var resolution = _flowParser.Resolve(flow, conversation.StepKey, message.Trigger);

            // Advance and CatchAll both move the conversation on, but only when the parser
            // returned a next step. Any other outcome, or a null step, falls through to the
            // duplicate guard and then the mismatch handling.
            if (resolution.Outcome == FlowOutcome.Advance || resolution.Outcome == FlowOutcome.CatchAll)
            {
                if (resolution.NextStep != null)
                {
                    var nextStep = resolution.NextStep;

                    // The conversation moves to the next step before that step is queued. The
                    // fresh state stores the step key and the trigger that led to it, which the
                    // duplicate guard later reads back.
                    await _conversationService.AdvanceAsync(conversation, nextStep.Key, settings.ConversationWindowHours,
                        FlowConversationState.FreshFor(nextStep.Key, message.Trigger));

                    // The message id, or the conversation id as text when there is no mid, fills
                    // the row's CommentId slot. The step row is tied to the conversation unless
                    // the step is terminal.
                    await QueueFlowStepAsync(storeId, settings, account, conversation, nextStep, message.MessageId ?? conversation.Id.ToString(),
                        conversation.FromUser, conversation.FromUsername, traceId, autoApprove);

                    await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Info, STEP_PROCESS_EVENTS,
                        $"Advanced conversation {conversation.Id} to step '{nextStep.Key}'.", socialAccountId: account.Id);
                    return;
                }
            }

            // Duplicate/stale payload guard (fail closed): an answer that repeats the answer which
            // brought the conversation to this step is a replay of input already processed, not
            // new input. It must neither consume a re-ask attempt nor queue another nudge.
            var currentState = FlowConversationState.Parse(conversation.ContextJson, conversation.StepKey);
            // The partial-echo check only applies before any mismatch at this step. Once the user
            // has been nudged, a partial echo is treated as a real, unmatched reply.
            if (_flowParser.IsRepeatOfArrivalAnswer(flow, conversation.StepKey, message.Trigger)
                || (currentState.ArrivalAnswer != null
                    && currentState.MismatchCount == 0
                    && _flowParser.IsPartialEchoOfArrivalAnswer(currentState.ArrivalAnswer, message.Trigger)))
            {
                await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Debug, STEP_PROCESS_EVENTS,
                    $"Ignored duplicate/stale answer for conversation {conversation.Id} at step '{conversation.StepKey}'.",
                    socialAccountId: account.Id);
                return;
            }

            await HandleMismatchAsync(storeId, settings, account, conversation, flow, traceId, autoApprove);
        }

        /// <summary>
        /// Nudges (or closes) the conversation after an unrecognized reply.
        /// </summary>
        private async Task HandleMismatchAsync(int storeId, InstagramAutomationSettings settings,
            SocialAccount account, SocialConversation conversation, FlowDefinition flow, string traceId, bool autoApprove)
        {
            // The step is looked up from the conversation's stored key, which may no longer exist
            // after the flow was edited.
            var currentStep = _flowParser.GetStep(flow, conversation.StepKey);

            if (currentStep == null)
            {
                // The conversation's step no longer exists in the flow: close it.
                await _pendingReplyService.SupersedePendingForConversationAsync(conversation.Id);
                await _conversationService.CompleteAsync(conversation);
                await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Info, STEP_PROCESS_EVENTS,
                    $"Closed conversation {conversation.Id}; its step '{conversation.StepKey}' no longer exists in the flow.",
                    socialAccountId: account.Id);
                return;
            }

            var state = FlowConversationState.Parse(conversation.ContextJson, conversation.StepKey);
            // The setting is clamped to 0..10, so 15 behaves as 10 and -1 as 0. With 0, the very
            // first unmatched reply closes the conversation.
            var maxReprompts = Math.Clamp(settings.FlowMismatchMaxReprompts, 0, 10);
            var now = DateTime.UtcNow;
            // These in-memory changes extend the expiry from now, using 24 hours when the window
            // setting is 0 or less. They are saved by the UpdateConversationAsync calls on the
            // deferred-close and nudge paths.
            conversation.LastInteractionAtUtc = now;
            conversation.ExpiresAtUtc = now.AddHours(settings.ConversationWindowHours > 0 ? settings.ConversationWindowHours : 24);

            // For example, with max 2, the first two unmatched replies nudge and raise the count
            // from 0 to 1 to 2. The third finds count 2 and closes the conversation.
            if (state.MismatchCount >= maxReprompts)
            {
                // The closing message is subject to the anti-flood cap like the nudge. When it is
                // suppressed, the close is deferred instead of losing the close notice silently.
                var closed = await CloseWithClosingTextAsync(storeId, settings, account, conversation, currentStep, traceId, autoApprove);
                if (!closed)
                {
                    await _conversationService.UpdateConversationAsync(conversation);
                    await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Debug, STEP_PROCESS_EVENTS,
                        $"Closing of conversation {conversation.Id} deferred (anti-flood); will retry.",
                        socialAccountId: account.Id);
                    return;
                }

                await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Info, STEP_PROCESS_EVENTS,
                    $"Closed conversation {conversation.Id} after {state.MismatchCount} unmatched repl(ies) at step '{conversation.StepKey}'.",
                    socialAccountId: account.Id);
                return;
            }

            // The nudge text is built even when the step is terminal, but it is only queued for
            // non-terminal steps.
            var nudge = await BuildMismatchNudgeAsync(flow, conversation.StepKey);
            // A terminal step never gets a nudge, so its counter stays put and only the refreshed
            // timestamps are saved.
            var reprompted = currentStep != null && !currentStep.IsTerminal && await QueuePlainDmAsync(storeId, settings,
                account, conversation, nudge, traceId, autoApprove);

            if (reprompted)
            {
                // The counter advances only when the nudge was actually queued; a suppressed nudge
                // is retried on the user's next reply.
                state.MismatchCount++;
                state.LastReaskAtUtc = now;
                conversation.ContextJson = state.Serialize();
            }
            await _conversationService.UpdateConversationAsync(conversation);

            await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Debug, STEP_PROCESS_EVENTS,
                reprompted
                    ? $"Conversation {conversation.Id} received an unmatched reply at step '{conversation.StepKey}'; nudged ({state.MismatchCount}/{maxReprompts})."
                    : $"Conversation {conversation.Id} received an unmatched reply at step '{conversation.StepKey}'; nudge suppressed (anti-flood), counter held.",
                socialAccountId: account.Id);
        }

        private async Task<string> BuildMismatchNudgeAsync(FlowDefinition flow, string currentStepKey)
        {
            // At most two expected phrases are taken from the step to fill the template's hint.
            var hint = _flowParser.GetExpectedHint(flow, currentStepKey, maxPhrases: 2);
            if (string.IsNullOrWhiteSpace(hint))
                return await _localizationService.GetResourceAsync(MISMATCH_NUDGE_GENERIC_RESOURCE);

            var template = await _localizationService.GetResourceAsync(MISMATCH_NUDGE_RESOURCE);
            if (string.IsNullOrWhiteSpace(template))
                return await _localizationService.GetResourceAsync(MISMATCH_NUDGE_GENERIC_RESOURCE);

            // Every "{hint}" in the template is replaced. A template without the placeholder is
            // sent unchanged.
            return template.Replace("{hint}", hint);
        }

        /// <summary>
        /// The opt-out is stored first, then the user's active conversation, if any, is marked
        /// opted out. Rows already queued stay in place, and SendSingleAsync rejects them at send
        /// time because the user is opted out.
        /// </summary>
        private async Task HandleOptOutAsync(int storeId, SocialAccount account, string fromUserId, string traceId)
        {
            await _optOutService.AddOptOutAsync(storeId, account.Id, fromUserId);

            var activeConversation = await _conversationService.GetActiveConversationAsync(account.Id, fromUserId);
            if (activeConversation != null)
                await _conversationService.MarkOptedOutAsync(activeConversation);

            await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Info, STEP_PROCESS_EVENTS,
                $"User '{fromUserId}' opted out; messaging suppressed.", socialAccountId: account.Id);
        }

        /// <inheritdoc />
        public async Task SendPendingAsync(int storeId)
        {
            // Settings and the list of ready rows are read once per pass, and the rows are sent
            // one by one in the order returned.
            var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
            var ready = await _pendingReplyService.GetReadyToSendAsync(storeId, DateTime.UtcNow);

            foreach (var reply in ready)
            {
                // Any exception from one reply is routed to HandleSendFailureAsync, which counts
                // an attempt and schedules a retry, and the loop continues with the next reply.
                try
                {
                    await SendSingleAsync(storeId, settings, reply);
                }
                catch (Exception ex)
                {
                    await HandleSendFailureAsync(storeId, settings, reply, ex.Message);
                }
            }
        }

        private async Task SendSingleAsync(int storeId, InstagramAutomationSettings settings,
            InstagramPendingReply reply)
        {
            // The checks run in order: account, owning conversation, opt-out, per-user cooldown,
            // hourly account limit, token. Each early return only changes the status; none of them
            // counts as a failed attempt.
            var account = await _accountService.GetAccountByIdAsync(reply.SocialAccountId);
            if (account == null || !account.Active)
            {
                reply.Status = PendingReplyStatus.Failed;
                await _pendingReplyService.UpdatePendingReplyAsync(reply);
                await _eventLogService.LogAsync(storeId, reply.TraceId, SocialEventLogLevel.Warning,
                    STEP_SEND_PENDING, $"Reply {reply.Id} has no active account; marked failed.",
                    socialAccountId: reply.SocialAccountId);
                return;
            }

            // A step reply belongs to a conversation that may have closed while it was queued:
            // never deliver a stale step onto a conversation that is no longer active.
            if (reply.ConversationId > 0)
            {
                var ownerConversation = await _conversationService.GetConversationByIdAsync(reply.ConversationId);
                if (ownerConversation == null || ownerConversation.Status != ConversationStatus.Active)
                {
                    reply.Status = PendingReplyStatus.Superseded;
                    reply.NextRetryAtUtc = null;
                    await _pendingReplyService.UpdatePendingReplyAsync(reply);
                    await _eventLogService.LogAsync(storeId, reply.TraceId, SocialEventLogLevel.Info, STEP_SEND_PENDING,
                        $"Reply {reply.Id} superseded; its conversation is no longer active.",
                        socialAccountId: account.Id);
                    return;
                }
            }

            // An opted-out recipient's row is set to Rejected and never retried.
            if (await _optOutService.IsOptedOutAsync(account.Id, reply.FromUser))
            {
                reply.Status = PendingReplyStatus.Rejected;
                await _pendingReplyService.UpdatePendingReplyAsync(reply);
                await _eventLogService.LogAsync(storeId, reply.TraceId, SocialEventLogLevel.Info, STEP_SEND_PENDING,
                    $"Reply {reply.Id} suppressed; user '{reply.FromUser}' opted out.", socialAccountId: account.Id);
                return;
            }

            // Per-user floor between automated sends: skip (and reschedule) while the recipient's
            // cooldown is still open.
            if (settings.FlowMessageCooldownSeconds > 0
                && !await _rateLimiter.CanSendToRecipientAsync(account.Id, reply.FromUser, settings.FlowMessageCooldownSeconds))
            {
                reply.Status = PendingReplyStatus.Retrying;
                reply.NextRetryAtUtc = DateTime.UtcNow.AddSeconds(settings.FlowMessageCooldownSeconds);
                await _pendingReplyService.UpdatePendingReplyAsync(reply);
                await _eventLogService.LogAsync(storeId, reply.TraceId, SocialEventLogLevel.Debug, STEP_SEND_PENDING,
                    $"Reply {reply.Id} deferred by the per-user cooldown.", socialAccountId: account.Id);
                return;
            }

            // When the account's hourly DM limit is reached, the row is deferred by a flat 5
            // minutes and not by the exponential backoff.
            if (!await _rateLimiter.CanSendAsync(account.Id, settings.MaxDmPerHourPerAccount))
            {
                reply.Status = PendingReplyStatus.Retrying;
                reply.NextRetryAtUtc = DateTime.UtcNow.AddMinutes(RETRY_BACKOFF_BASE_MINUTES);
                await _pendingReplyService.UpdatePendingReplyAsync(reply);
                await _eventLogService.LogAsync(storeId, reply.TraceId, SocialEventLogLevel.Warning, STEP_SEND_PENDING,
                    $"Rate limit reached for account {account.Id}; reply {reply.Id} deferred.",
                    socialAccountId: account.Id);
                return;
            }

            var accessToken = await _tokenService.GetDecryptedAccessTokenAsync(account.Id);
            // A missing token throws, so the row goes through HandleSendFailureAsync with backoff,
            // like any other delivery error.
            if (string.IsNullOrEmpty(accessToken))
                throw new MetaGraphException("The account has no stored access token.", 0, 0, null, null, null);

            var version = settings.GraphApiVersion;

            // The public comment reply goes out before the DM. Rows without public text skip this
            // call.
            if (!string.IsNullOrWhiteSpace(reply.PublicReplyText))
            {
                await _metaGraphService.ReplyToCommentAsync(account.Platform, reply.CommentId, reply.PublicReplyText,
                    accessToken, version);
            }

            // Compose the final DM: the text plus, optionally, the resource URL.
            var dmBody = reply.DmText ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(reply.ResourceUrl))
                dmBody = string.IsNullOrWhiteSpace(dmBody) ? reply.ResourceUrl : dmBody + "\n" + reply.ResourceUrl;

            var quickReplies = DeserializeQuickReplies(reply.QuickRepliesJson);

            // An empty body without quick replies has nothing to deliver; sending nothing is the safe call.
            if (!string.IsNullOrWhiteSpace(dmBody) || (quickReplies is { Count: > 0 }))
            {
                // The public comment reply above is already sent when this runs; if the DM throws,
                // the row keeps no public reply, so the retry path resends the DM alone.
                try
                {
                    await DeliverDirectMessageAsync(storeId, settings, account, reply, dmBody, quickReplies, accessToken, version);
                }
                catch
                {
                    // Clearing the public text before rethrowing keeps the retry from posting the
                    // comment reply a second time; HandleSendFailureAsync then saves the row.
                    reply.PublicReplyText = null;
                    throw;
                }
                // Only delivered DMs are counted toward the hourly limit and the per-user
                // cooldown. Public comment replies are not counted.
                await _rateLimiter.RecordSendAsync(account.Id);
                await _rateLimiter.RecordSendToRecipientAsync(account.Id, reply.FromUser, settings.FlowMessageCooldownSeconds);
            }

            reply.Status = PendingReplyStatus.Sent;
            reply.NextRetryAtUtc = null;
            await _pendingReplyService.UpdatePendingReplyAsync(reply);

            await _eventLogService.LogAsync(storeId, reply.TraceId, SocialEventLogLevel.Info, STEP_SEND_PENDING,
                $"Reply {reply.Id} sent for comment '{reply.CommentId}'.", socialAccountId: account.Id);
        }

        /// <summary>
        /// Delivers a pending reply's direct message. Inside the conversation window it goes out as
        /// a plain conversational DM. Outside the window, when the reply carries a comment id, it
        /// goes out through the Private Replies API (comments edge) instead.
        /// </summary>
        private async Task DeliverDirectMessageAsync(int storeId, InstagramAutomationSettings settings,
            SocialAccount account, InstagramPendingReply reply, string dmBody, IList<MetaQuickReply> quickReplies,
            string accessToken, string version)
        {
            // Decides the channel for this one row from the user's messaging window at send time,
            // not at queue time.
            var windowOpen = await _conversationService.IsWithinWindowAsync(account.Id, reply.FromUser,
                settings.ConversationWindowHours);

            // A private reply is used only when the window is closed and the row has a comment id.
            // With a closed window and no comment id, the plain DM path is still taken.
            var usePrivateReply = !windowOpen && !string.IsNullOrEmpty(reply.CommentId);

            // Pending replies created before the IGSID column existed carry no FromUserId:
            // fall back to FromUser as the recipient.
            var recipientId = reply.FromUserId;
            // The FromUser fallback is only needed on the plain DM path, because a private reply
            // is addressed by comment id instead.
            if (!usePrivateReply && string.IsNullOrEmpty(recipientId))
            {
                recipientId = reply.FromUser;
                await _eventLogService.LogAsync(reply.StoreId, reply.TraceId, SocialEventLogLevel.Warning,
                    STEP_SEND_PENDING,
                    $"Reply {reply.Id} has no stored IGSID (FromUserId); falling back to '{reply.FromUser}' as the direct-message recipient. " +
                    "This reply predates the IGSID column and may be rejected by Instagram.",
                    socialAccountId: account.Id);
            }

            await _eventLogService.LogAsync(storeId, reply.TraceId, SocialEventLogLevel.Info, STEP_SEND_PENDING,
                $"Reply {reply.Id} delivery channel: {(usePrivateReply ? "private reply (comment_id)" : "direct message (IGSID)")} " +
                $"(window open: {windowOpen}, comment id present: {!string.IsNullOrEmpty(reply.CommentId)}).",
                socialAccountId: account.Id);

            // The four send calls cover every mix of buttons (with or without) and channel
            // (private reply or direct message).
            if (quickReplies is { Count: > 0 })
            {
                if (usePrivateReply)
                {
                    // Private replies are addressed through the account's own ExternalId and the
                    // comment id, never through the recipient's id.
                    await _metaGraphService.SendPrivateReplyWithQuickRepliesAsync(account.Platform, account.ExternalId,
                        reply.CommentId, dmBody, quickReplies, accessToken, version);
                }
                else
                {
                    await _metaGraphService.SendDirectMessageWithQuickRepliesAsync(account.Platform, recipientId,
                        dmBody, quickReplies, accessToken, version);
                }
            }
            else if (usePrivateReply)
            {
                await _metaGraphService.SendPrivateReplyAsync(account.Platform, account.ExternalId, reply.CommentId,
                    dmBody, accessToken, version);
            }
            else
            {
                await _metaGraphService.SendDirectMessageAsync(account.Platform, recipientId, dmBody, accessToken, version);
            }

            // After a private reply, the user's interaction is recorded, so later steps in this
            // conversation can go out as plain DMs inside the window.
            if (usePrivateReply)
            {
                // The private reply legitimately opens one messaging window with this recipient.
                await _conversationService.RecordInteractionAsync(storeId, account.Id, reply.FromUser, DateTime.UtcNow);
            }
        }

        private async Task HandleSendFailureAsync(int storeId, InstagramAutomationSettings settings,
            InstagramPendingReply reply, string error)
        {
            // The attempt count is raised before the limit check, so MaxPendingReplyAttempts is
            // the number of retries allowed after the first failure.
            reply.Attempts++;

            // For example, with a maximum of 3, failures one to three reschedule after 5, 10 and
            // 20 minutes, and the fourth sets Failed.
            if (reply.Attempts > settings.MaxPendingReplyAttempts)
            {
                reply.Status = PendingReplyStatus.Failed;
                reply.NextRetryAtUtc = null;
            }
            else
            {
                reply.Status = PendingReplyStatus.Retrying;
                // The delay doubles per attempt and is capped at one day (1440 minutes). Attempt 9
                // waits 1280 minutes; attempt 10 would need 2560 and is capped at 1440.
                var backoffMinutes = Math.Min(RETRY_BACKOFF_BASE_MINUTES * Math.Pow(2, reply.Attempts - 1),
                    TimeSpan.FromDays(1).TotalMinutes);
                reply.NextRetryAtUtc = DateTime.UtcNow.AddMinutes(backoffMinutes);
            }

            await _pendingReplyService.UpdatePendingReplyAsync(reply);

            // The final failure is logged as an error; a failure that will be retried is logged as
            // a warning.
            var level = reply.Status == PendingReplyStatus.Failed ? SocialEventLogLevel.Error : SocialEventLogLevel.Warning;
            await _eventLogService.LogAsync(storeId, reply.TraceId, level, STEP_SEND_PENDING,
                $"Delivery of reply {reply.Id} failed (attempt {reply.Attempts}): {error}.",
                new { reply.Attempts, reply.StatusId }, reply.SocialAccountId);
        }

        /// <inheritdoc />
        public async Task ExpireConversationsAsync(int storeId)
        {
            var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);

            // Silence re-asks run before expiration so a conversation due for its nudge/closing is
            // processed in this same pass (the closing makes it Completed).
            var now = DateTime.UtcNow;
            // The sweep runs first with the same "now" as expiry, so a conversation due for its
            // closing is completed before the expiry passes count it.
            await RunSilenceReaskSweepAsync(storeId, settings, now);

            var expired = await _conversationService.ExpireStaleAsync(storeId, now);
            var closed = await _conversationService.CloseStaleWindowsAsync(storeId, settings.ConversationWindowHours, now);

            // Bound the processed-message ledger growth with an age purge.
            var retentionDays = Math.Max(7, settings.EventLogRetentionDays);
            await _processedMessageService.PurgeOldAsync(storeId, retentionDays);

            // A log entry is written only when something expired or closed, and it gets a fresh
            // trace id because no event started this pass.
            if (expired > 0 || closed > 0)
            {
                await _eventLogService.LogAsync(storeId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Info,
                    "expire_conversations", $"Expired {expired} conversation(s) and closed {closed} messaging window(s).");
            }
        }

        /// <summary>
        /// Re-asks (or closes) active conversations silent for longer than their step's AFTER
        /// threshold. Each candidate is re-read fresh before it is changed.
        /// </summary>
        private async Task RunSilenceReaskSweepAsync(int storeId, InstagramAutomationSettings settings, DateTime now)
        {
            // The list is only a snapshot. Each entry is re-read below, because the webhook path
            // or an earlier iteration may have changed it meanwhile.
            var snapshots = await _conversationService.GetActiveConversationsAsync(storeId);
            if (snapshots.Count == 0)
                return;

            foreach (var snapshot in snapshots)
            {
                try
                {
                    var conversation = await _conversationService.GetConversationByIdAsync(snapshot.Id);
                    if (conversation == null || conversation.Status != ConversationStatus.Active)
                        continue; // Concurrently completed/expired by another pass or the webhook.

                    var keyword = conversation.KeywordId.HasValue
                        ? await _keywordService.GetKeywordByIdAsync(conversation.KeywordId.Value)
                        : null;
                    var flow = _flowParser.Parse(keyword?.DmFlowJson);

                    // Conversations whose flow, step or re-ask block is missing, or whose re-ask
                    // is disabled, are left alone by the sweep.
                    var step = flow == null ? null : _flowParser.GetStep(flow, conversation.StepKey);
                    var reask = step?.Reask;
                    if (reask == null || !reask.Enabled)
                        continue;

                    // Each value falls back from the step to the store setting, then to a fixed
                    // default. For example, a step with 0 minutes and a setting of 0 waits 360
                    // minutes (6 hours), with 2 retries.
                    var afterMinutes = reask.AfterMinutes > 0 ? reask.AfterMinutes
                        : settings.FlowDefaultReaskAfterMinutes > 0 ? settings.FlowDefaultReaskAfterMinutes : 360;
                    var retries = reask.Retries > 0 ? reask.Retries
                        : settings.FlowDefaultReaskRetries > 0 ? settings.FlowDefaultReaskRetries : 2;

                    var state = FlowConversationState.Parse(conversation.ContextJson, conversation.StepKey);

                    // Inactivity is measured from the last interaction or the last re-ask, so a
                    // freshly nudged conversation is not nudged again on the next sweep.
                    var anchor = state.LastReaskAtUtc.HasValue && state.LastReaskAtUtc.Value > conversation.LastInteractionAtUtc
                        ? state.LastReaskAtUtc.Value
                        : conversation.LastInteractionAtUtc;

                    if (now - anchor < TimeSpan.FromMinutes(afterMinutes))
                        continue;

                    // An inactive or missing account leaves the conversation untouched, so it is
                    // checked again on the next sweep.
                    var account = await _accountService.GetAccountByIdAsync(conversation.SocialAccountId);
                    if (account == null || !account.Active)
                        continue;

                    var autoApprove = keyword?.AutoApprove == true || settings.AutoApproveByDefault;
                    var traceId = _eventLogService.GenerateTraceId();

                    if (state.ReaskAttempt < retries)
                    {
                        // ReaskAttempt indexes the step's attempt list. ElementAtOrDefault returns
                        // null past its end, so a missing attempt counts as an empty one.
                        var reaskText = reask.Attempts?.ElementAtOrDefault(state.ReaskAttempt)?.Text;
                        if (string.IsNullOrWhiteSpace(reaskText))
                        {
                            // An empty attempt consumes its slot silently and resets the clock.
                            state.ReaskAttempt++;
                            state.LastReaskAtUtc = now;
                            conversation.ContextJson = state.Serialize();
                            await _conversationService.UpdateConversationAsync(conversation);
                            continue;
                        }

                        var queued = await QueuePlainDmAsync(storeId, settings, account, conversation,
                            reaskText, traceId, autoApprove);

                        // The attempt only advances when the message was queued. A suppressed
                        // nudge is tried again on a later sweep with the same attempt number.
                        if (queued)
                        {
                            state.ReaskAttempt++;
                            state.LastReaskAtUtc = now;
                            conversation.ContextJson = state.Serialize();
                            await _conversationService.UpdateConversationAsync(conversation);
                        }

                        await _eventLogService.LogAsync(storeId, traceId,
                            queued ? SocialEventLogLevel.Debug : SocialEventLogLevel.Debug, STEP_REASK,
                            queued ? $"Re-asked silent conversation {conversation.Id} (attempt {state.ReaskAttempt}/{retries})."
                                : $"Silence nudge for conversation {conversation.Id} suppressed (anti-flood); attempt held.",
                            socialAccountId: account.Id);
                        continue;
                    }

                    // All attempts delivered: close with the configured (or default) closing text.
                    var closed = await CloseWithClosingTextAsync(storeId, settings, account, conversation, step, traceId, autoApprove);

                    await _eventLogService.LogAsync(storeId, traceId, closed ? SocialEventLogLevel.Info : SocialEventLogLevel.Debug,
                        STEP_REASK,
                        closed ? $"Closed silent conversation {conversation.Id} after {retries} re-ask attempt(s)."
                            : $"Closing of silent conversation {conversation.Id} deferred (anti-flood); will retry.",
                        socialAccountId: account.Id);
                }
                catch (Exception ex)
                {
                    await _eventLogService.LogAsync(storeId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Error,
                        STEP_REASK, $"Silence re-ask failed for conversation {snapshot.Id}: {ex.Message}.",
                        socialAccountId: snapshot.SocialAccountId);
                }
            }
        }

        /// <inheritdoc />
        public async Task<int> ResetTrialArtifactsAsync(int storeId)
        {
            // A positive store id resets only that store. Otherwise every store plus store 0 is
            // covered, and Distinct ensures a store id of 0 is not processed twice.
            IList<int> storeIds;
            if (storeId > 0)
                storeIds = new[] { storeId };
            else
                storeIds = (await _storeService.GetAllStoresAsync()).Select(store => store.Id).Prepend(0).Distinct().ToList();

            var total = 0;
            foreach (var id in storeIds)
                total += await _conversationService.CloseStuckTrialConversationsAsync(id);

            if (total > 0)
            {
                // The summary is logged under the store id that was passed in, so a reset across
                // all stores is logged under 0.
                await _eventLogService.LogAsync(storeId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Info,
                    "reset_trial_artifacts", $"Closed {total} stuck trial conversation(s) so live processing is no longer blocked.");
            }

            return total;
        }

        #endregion
    }
}

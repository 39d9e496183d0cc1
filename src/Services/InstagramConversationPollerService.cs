using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Nop.Core.Caching;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services.Graph;
using Nop.Services.Configuration;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <summary>
/// Turns the newest messages of each active conversation into received events shaped like webhook
/// entries, so they go through the same processing as pushed webhooks.
/// </summary>
public class InstagramConversationPollerService : IInstagramConversationPoller
{
    private const string STEP_POLL_MESSAGES = "poll_messages";

    //a defensive cap on the backfill depth of the FIRST poll of a conversation, limiting how much history a single sweep may ingest.
    private const int MaxFirstPollLookbackHours = 24;

    //the number of newest thread messages requested per conversation on each sweep.
    private const int MessageLimit = 25;

    private readonly IInstagramAccountService _accountService;
    private readonly IInstagramConversationService _conversationService;
    private readonly IInstagramTokenService _tokenService;
    private readonly IMetaGraphService _metaGraphService;
    private readonly IRepository<InstagramEvent> _eventRepository;
    private readonly ISettingService _settingService;
    private readonly ISocialEventLogService _eventLogService;

    public InstagramConversationPollerService(IInstagramAccountService accountService,
        IInstagramConversationService conversationService,
        IInstagramTokenService tokenService,
        IMetaGraphService metaGraphService,
        IRepository<InstagramEvent> eventRepository,
        ISettingService settingService,
        ISocialEventLogService eventLogService)
    {
        _accountService = accountService;
        _conversationService = conversationService;
        _tokenService = tokenService;
        _metaGraphService = metaGraphService;
        _eventRepository = eventRepository;
        _settingService = settingService;
        _eventLogService = eventLogService;
    }

    /// <summary>
    /// Builds the idempotency key of a polled message from the store, the account and the message identifiers.
    /// </summary>
    private static string BuildPollEventId(int storeId, int accountId, string messageId)
    {
        // The store and account are part of the key, so the same message id seen through two
        // accounts or stores yields two distinct events; the "poll" prefix keeps these keys apart
        // from keys built from other inputs.
        var data = $"poll|{storeId}|{accountId}|{messageId}";
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(data));
        // Lowercase hex of a SHA-256 digest is always 64 characters, whatever the length of the
        // message id.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>
    /// Builds the raw JSON of a polled message in the shape of a webhook messaging entry.
    /// </summary>
    private static string BuildSyntheticEntry(string accountExternalId, GraphMessage message)
    {
        // Mirrors one webhook messaging entry with a single item, so consumers of RawJson need no
        // separate path for polled messages.
        var entry = new
        {
            id = accountExternalId,
            time = new DateTimeOffset(message.CreatedTimeUtc, TimeSpan.Zero).ToUnixTimeSeconds(),
            messaging = new object[]
            {
                new
                {
                    // A null text becomes an empty string, so the serialized entry always carries
                    // a text field.
                    sender = new { id = message.FromId },
                    message = new { mid = message.Id, text = message.Text ?? string.Empty }
                }
            }
        };

        return JsonSerializer.Serialize(entry);
    }

    /// <summary>
    /// Runs one polling cycle for a store: when polling is enabled, retrieves the recent messages of every active conversation on each
    /// active account with a stored token and ingests any new inbound message as an event. A no-op when polling is disabled in the settings.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    public async Task PollAsync(int storeId)
    {
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
        if (!settings.MessagePollingEnabled)
            return;

        var conversations = await _conversationService.GetActiveConversationsAsync(storeId);
        if (conversations.Count == 0)
            return;

        // Grouping by account loads each account and its token once per sweep rather than once per
        // conversation.
        foreach (var group in conversations.GroupBy(conversation => conversation.SocialAccountId))
        {
            var account = await _accountService.GetAccountByIdAsync(group.Key);
            if (account is null || !account.Active)
                continue;

            var token = await _tokenService.GetDecryptedAccessTokenAsync(account.Id);
            if (string.IsNullOrEmpty(token))
            {
                await _eventLogService.LogAsync(storeId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Debug, STEP_POLL_MESSAGES,
                    $"Account '{account.Username}' has no stored token; conversation poll skipped.", socialAccountId: account.Id);
                continue;
            }

            foreach (var conversation in group)
                await PollConversationAsync(storeId, settings, account, conversation, token);
        }
    }

    /// <summary>
    /// Retrieves one conversation's recent messages and ingests any inbound message it has not seen before.
    /// </summary>
    private async Task PollConversationAsync(int storeId, InstagramAutomationSettings settings, SocialAccount account,
        SocialConversation conversation, string token)
    {
        if (string.IsNullOrEmpty(conversation.FromUser))
            return;

        var now = DateTime.UtcNow;

        //per-conversation throttle: a conversation polled within the minimum interval is skipped.
        if (settings.MessagePollMinIntervalSeconds > 0 && conversation.LastPolledOnUtc.HasValue &&
            conversation.LastPolledOnUtc.Value > now.AddSeconds(-settings.MessagePollMinIntervalSeconds))
            return;

        // The backfill is the conversation window capped at 24 hours, for example 48 becomes 24, 6
        // stays 6, and 0 or less falls back to 24.
        var backfillHours = Math.Min(settings.ConversationWindowHours > 0 ? settings.ConversationWindowHours : MaxFirstPollLookbackHours, MaxFirstPollLookbackHours);
        // Only a conversation never polled uses the backfill; afterwards the stored high-water
        // mark is the lower bound.
        var sinceUtc = conversation.LastPolledOnUtc ?? now.AddHours(-backfillHours);

        //floor at the actual activation time: messages that predate the start of the flow must not backfill.
        if (conversation.FlowStartedOnUtc.HasValue && conversation.FlowStartedOnUtc.Value > sinceUtc)
            sinceUtc = conversation.FlowStartedOnUtc.Value;

        GraphConversationThread thread;
        try
        {
            thread = await _metaGraphService.GetConversationWithUserAsync(account.Platform, account.ExternalId, conversation.FromUser, token,
                settings.GraphApiVersion, MessageLimit);
        }
        catch (MetaGraphException ex)
        {
            await _eventLogService.LogAsync(storeId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Warning, STEP_POLL_MESSAGES,
                $"Polling the conversation with '{conversation.FromUsername ?? conversation.FromUser}' failed: {ex.Message}.", socialAccountId: account.Id);
            return;
        }

        var ingested = 0;
        // Starts at the lower bound so the mark never moves backwards when the thread is empty or
        // holds only older messages.
        var maxCreatedUtc = sinceUtc;

        // The high-water mark is raised before any filter, so the account's own replies and
        // id-less messages also advance it and are not looked at again.
        foreach (var message in thread?.Messages ?? new System.Collections.Generic.List<GraphMessage>())
        {
            if (message.CreatedTimeUtc > maxCreatedUtc)
                maxCreatedUtc = message.CreatedTimeUtc;

            //the account's own messages travel the same thread; they are not inbound.
            if (!string.IsNullOrEmpty(account.ExternalId) && string.Equals(message.FromId, account.ExternalId, StringComparison.Ordinal))
                continue;

            //already handled by a previous sweep or by the time-bounded backfill floor.
            if (message.CreatedTimeUtc < sinceUtc)
                continue;

            //an inbound message without an id cannot be deduplicated and would duplicate on every sweep.
            if (string.IsNullOrEmpty(message.Id))
            {
                await _eventLogService.LogAsync(storeId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Debug, STEP_POLL_MESSAGES,
                    "A polled message carried no id and was skipped.", socialAccountId: account.Id);
                continue;
            }

            var eventId = BuildPollEventId(storeId, account.Id, message.Id);
            // Checked against the database per message because inserts are not batched; a message
            // already queued by an earlier sweep is skipped here.
            var duplicate = await _eventRepository.Table.AnyAsync(existing => existing.EventId == eventId && existing.StoreId == storeId);
            if (duplicate)
                continue;

            var entry = BuildSyntheticEntry(account.ExternalId, message);

            await _eventRepository.InsertAsync(new InstagramEvent
            {
                EventId = eventId,
                Type = "instagram",
                Platform = account.Platform,
                SocialAccountId = account.Id,
                RawJson = entry,
                StatusId = (int)InstagramEventStatus.Received,
                TraceId = _eventLogService.GenerateTraceId(),
                ReceivedOnUtc = now,
                StoreId = storeId
            }, false);
            ingested++;
        }

        // Saved even when nothing was ingested; the next lower bound becomes the newest message
        // time seen. A message with that exact timestamp is looked at again, and the event-id
        // check above skips the one already ingested.
        conversation.LastPolledOnUtc = maxCreatedUtc;
        await _conversationService.UpdateConversationAsync(conversation);

        if (ingested > 0)
        {
            await _eventLogService.LogAsync(storeId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Info, STEP_POLL_MESSAGES,
                $"Ingested {ingested} polled message(s) from the conversation with '{conversation.FromUsername ?? conversation.FromUser}'.",
                socialAccountId: account.Id);
        }
    }
}

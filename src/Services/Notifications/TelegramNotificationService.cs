using System.Net;
using System.Text;
using System.Text.Json;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

/// <summary>
/// Telegram notification service.
///
/// Sends messages through an <c>HttpClient</c> obtained from
/// <c>IHttpClientFactory</c>, decrypting the bot token with <c>IEncryptionService</c>
/// only when a message is actually sent.
/// </summary>
public class TelegramNotificationService : ITelegramNotificationService
{
    #region Fields

    /// <summary>
    /// The drafted reply is cut to this many characters before encoding, which keeps the approval
    /// message well inside Telegram's message length limit.
    /// </summary>
    private const int APPROVAL_SUMMARY_MAX_LENGTH = 600;

    private readonly IEncryptionService _encryptionService;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IInstagramAccountService _accountService;
    private readonly IInstagramPendingReplyService _pendingReplyService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationLanguageResolver _notificationLanguageResolver;
    private readonly ISettingService _settingService;
    private readonly ISocialEventLogService _eventLogService;

    #endregion

    #region Ctor

    public TelegramNotificationService(IEncryptionService encryptionService,
        IHttpClientFactory httpClientFactory,
        IInstagramAccountService accountService,
        IInstagramPendingReplyService pendingReplyService,
        ILocalizationService localizationService,
        INotificationLanguageResolver notificationLanguageResolver,
        ISettingService settingService,
        ISocialEventLogService eventLogService)
    {
        _encryptionService = encryptionService;
        _httpClientFactory = httpClientFactory;
        _accountService = accountService;
        _pendingReplyService = pendingReplyService;
        _localizationService = localizationService;
        _notificationLanguageResolver = notificationLanguageResolver;
        _settingService = settingService;
        _eventLogService = eventLogService;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Decrypt the configured bot token, logging the outcome on failure
    /// </summary>
    private async Task<string> ResolveBotTokenAsync(int storeId, InstagramAutomationSettings settings, string step)
    {
        // An empty stored token yields null without a log entry; callers that need a distinct
        // reason check the setting themselves first.
        if (string.IsNullOrWhiteSpace(settings.TelegramBotTokenEncrypted))
            return null;

        try
        {
            // An empty string as the key makes DecryptText use the default key configured in the
            // store's security settings.
            var token = _encryptionService.DecryptText(settings.TelegramBotTokenEncrypted, string.Empty);
            return string.IsNullOrWhiteSpace(token) ? null : token;
        }
        catch
        {
            // Decryption failures are swallowed and logged because a bad token must not break the
            // caller; null tells every caller to skip the request.
            await _eventLogService.LogAsync(storeId,
                _eventLogService.GenerateTraceId(),
                SocialEventLogLevel.Error,
                step,
                "The Telegram request was skipped: the stored bot token could not be decrypted.");

            return null;
        }
    }

    /// <summary>
    /// POST a JSON payload to a Telegram bot method and parse the response.
    ///
    /// Never lets an endpoint-level failure escape: failures are logged and
    /// reported as a null result.
    /// </summary>
    private async Task<JsonDocument> PostAsync(int storeId, string botToken, string method, object payload, string step)
    {
        try
        {
            var client = _httpClientFactory.CreateClient(InstagramAutomationDefaults.TelegramHttpClientName);

            // The bot token forms part of the URL path, so exception messages logged below can
            // contain the URL only through what HttpClient reports.
            var url = string.Concat("https://api.telegram.org/bot", botToken, "/", method);

            using var content = new StringContent(JsonSerializer.Serialize(payload), Encoding.UTF8, "application/json");
            using var response = await client.PostAsync(url, content);

            // The body is read before the status check but only parsed on success; a failed body
            // is not logged, only the status code.
            var responseBody = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                await _eventLogService.LogAsync(storeId,
                    _eventLogService.GenerateTraceId(),
                    SocialEventLogLevel.Error,
                    step,
                    $"The Telegram API returned a non-success status code ({(int)response.StatusCode}) for '{method}'.");

                return null;
            }

            // The caller owns the returned JsonDocument and must dispose it, which is why every
            // caller uses "using var".
            return JsonDocument.Parse(responseBody);
        }
        catch (Exception exception)
        {
            // Any exception, including a timeout or malformed JSON from Parse, ends here and is
            // reported as null.
            await _eventLogService.LogAsync(storeId,
                _eventLogService.GenerateTraceId(),
                SocialEventLogLevel.Error,
                step,
                $"The Telegram '{method}' request failed: {exception.Message}.");

            return null;
        }
    }

    /// <summary>
    /// Build the pre-send summary the Director reviews.
    ///
    /// It carries who sent the message, which account it concerns and the reply
    /// that was drafted. Every fragment is HTML-encoded before it is placed in a
    /// message sent with <c>parse_mode=HTML</c>.
    /// </summary>
    private async Task<string> BuildApprovalSummaryAsync(InstagramPendingReply reply,
        SocialAccount account, int languageId)
    {
        var heading = await _localizationService.GetResourceAsync(
            "Plugins.Misc.InstagramAutomation.Notification.Telegram.Approval.Heading",
            languageId, true, string.Empty, false);

        var fromLabel = await _localizationService.GetResourceAsync(
            "Plugins.Misc.InstagramAutomation.Notification.Telegram.Approval.From",
            languageId, true, string.Empty, false);

        var accountLabel = await _localizationService.GetResourceAsync(
            "Plugins.Misc.InstagramAutomation.Notification.Telegram.Approval.Account",
            languageId, true, string.Empty, false);

        var replyLabel = await _localizationService.GetResourceAsync(
            "Plugins.Misc.InstagramAutomation.Notification.Telegram.Approval.Reply",
            languageId, true, string.Empty, false);

        // The account name prefers Username, then Label, then ExternalId; a missing account shows
        // "-".
        var accountName = account == null
            ? "-"
            : !string.IsNullOrWhiteSpace(account.Username)
                ? account.Username
                : !string.IsNullOrWhiteSpace(account.Label)
                    ? account.Label
                    : account.ExternalId;

        // The DM text wins over the public reply when both are present, since only one draft fits
        // the summary.
        var content = !string.IsNullOrWhiteSpace(reply.DmText) ? reply.DmText : reply.PublicReplyText;
        // Truncation happens before HTML encoding so an entity such as "&amp;" is never cut in
        // half; for example, 700 characters become 600 plus an ellipsis.
        if (!string.IsNullOrWhiteSpace(content) && content.Length > APPROVAL_SUMMARY_MAX_LENGTH)
            content = string.Concat(content.AsSpan(0, APPROVAL_SUMMARY_MAX_LENGTH), "…");

        var sb = new StringBuilder();
        sb.AppendLine($"<b>{WebUtility.HtmlEncode(heading)}</b>");
        // FromUsername falls back to FromUser and then "-"; all values are encoded because
        // parse_mode=HTML would otherwise read them as markup.
        sb.AppendLine($"{WebUtility.HtmlEncode(fromLabel)}: {WebUtility.HtmlEncode(reply.FromUsername ?? reply.FromUser ?? "-")}");
        sb.AppendLine($"{WebUtility.HtmlEncode(accountLabel)}: {WebUtility.HtmlEncode(accountName ?? "-")}");
        sb.AppendLine($"{WebUtility.HtmlEncode(replyLabel)}:");
        sb.Append(WebUtility.HtmlEncode(content ?? "-"));

        return sb.ToString();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Send a short message to the configured Telegram chat
    /// </summary>
    /// <param name="storeId">Store id owning the settings</param>
    /// <param name="message">Message body (HTML allowed)</param>
    /// <returns>A task with a value indicating whether the message was sent</returns>
    public async Task<bool> SendMessageAsync(int storeId, string message)
    {
        // Empty messages are rejected before any settings load, since Telegram refuses empty text.
        if (string.IsNullOrWhiteSpace(message))
            return false;

        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);

        // A missing token or chat id is logged as a warning here; a token that fails to decrypt is
        // logged by ResolveBotTokenAsync instead.
        if (string.IsNullOrWhiteSpace(settings.TelegramBotTokenEncrypted) || string.IsNullOrWhiteSpace(settings.TelegramChatId))
        {
            await _eventLogService.LogAsync(storeId,
                _eventLogService.GenerateTraceId(),
                SocialEventLogLevel.Warning,
                "notify_telegram",
                "The Telegram alert was skipped: the bot token or chat id is not configured.");

            return false;
        }

        var botToken = await ResolveBotTokenAsync(storeId, settings, "notify_telegram");
        if (botToken == null)
            return false;

        var payload = new
        {
            chat_id = settings.TelegramChatId,
            text = message,
            parse_mode = "HTML",
            disable_web_page_preview = true
        };

        using var document = await PostAsync(storeId, botToken, "sendMessage", payload, "notify_telegram");
        // Success means only that Telegram answered with a 2xx status; the "ok" field is not
        // checked here.
        return document != null;
    }

    /// <summary>
    /// Send an alert for a digest that carries a critical failure.
    /// The message itself goes through <see cref="SendMessageAsync"/>.
    /// </summary>
    /// <param name="digest">Failure digest</param>
    /// <returns>A task with a value indicating whether the message was sent</returns>
    public async Task<bool> SendCriticalAlertAsync(NotificationDigest digest)
    {
        // Digests without a critical failure send nothing and report false, the same result as a
        // failed send.
        if (!digest.HasCritical)
            return false;

        var languageId = await _notificationLanguageResolver.GetOwnerLanguageIdAsync(digest.StoreId);

        var heading = await _localizationService.GetResourceAsync(
            "Plugins.Misc.InstagramAutomation.Notification.Telegram.Heading",
            languageId, true, string.Empty, false);

        var failedRepliesLabel = await _localizationService.GetResourceAsync(
            "Plugins.Misc.InstagramAutomation.Notification.FailedReplies",
            languageId, true, string.Empty, false);

        var sb = new StringBuilder();
        sb.AppendLine($"<b>{WebUtility.HtmlEncode(heading)}</b>");
        sb.AppendLine(WebUtility.HtmlEncode(digest.StoreName));
        // FailedReplyCount is a number and needs no encoding; the store name and labels are text
        // and do.
        sb.AppendLine($"{WebUtility.HtmlEncode(failedRepliesLabel)}: {digest.FailedReplyCount}");

        return await SendMessageAsync(digest.StoreId, sb.ToString());
    }

    /// <summary>
    /// Send the pre-publish summary and inline approve/reject keyboard into the
    /// configured owner chat, recording the resulting message id on the row.
    /// </summary>
    /// <param name="pendingReply">The parked reply awaiting a decision</param>
    /// <returns>A task with a value indicating whether the message was delivered</returns>
    public async Task<bool> SendApprovalRequestAsync(InstagramPendingReply pendingReply)
    {
        // A null pending reply is a programming error and throws, unlike the configuration gaps,
        // which return false.
        ArgumentNullException.ThrowIfNull(pendingReply);

        var storeId = pendingReply.StoreId;

        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);

        // Without the switch enabled, a bot token and a chat id there is nowhere
        // to send the request.
        if (!settings.TelegramApprovalEnabled
            || string.IsNullOrWhiteSpace(settings.TelegramBotTokenEncrypted)
            || string.IsNullOrWhiteSpace(settings.TelegramChatId))
        {
            // No log entry is written here, unlike SendMessageAsync, so a disabled approval switch
            // stays silent.
            return false;
        }

        var botToken = await ResolveBotTokenAsync(storeId, settings, "telegram_approval");
        if (botToken == null)
            return false;

        var languageId = await _notificationLanguageResolver.GetOwnerLanguageIdAsync(storeId);
        var account = await _accountService.GetAccountByIdAsync(pendingReply.SocialAccountId);
        var summary = await BuildApprovalSummaryAsync(pendingReply, account, languageId);

        // callback_data is capped at 64 bytes by the Bot API, so the payload is a
        // verb and the row id.
        var approveLabel = await _localizationService.GetResourceAsync(
            "Plugins.Misc.InstagramAutomation.Notification.Telegram.Approval.Approve",
            languageId, true, string.Empty, false);

        var rejectLabel = await _localizationService.GetResourceAsync(
            "Plugins.Misc.InstagramAutomation.Notification.Telegram.Approval.Reject",
            languageId, true, string.Empty, false);

        var payload = new
        {
            chat_id = settings.TelegramChatId,
            text = summary,
            parse_mode = "HTML",
            disable_web_page_preview = true,
            reply_markup = new
            {
                inline_keyboard = new[]
                {
                    new[]
                    {
                        new { text = approveLabel, callback_data = $"apv:{pendingReply.Id}" },
                        new { text = rejectLabel, callback_data = $"rej:{pendingReply.Id}" }
                    }
                }
            }
        };

        using var document = await PostAsync(storeId, botToken, "sendMessage", payload, "telegram_approval");
        if (document == null)
            return false;

        // The message id is stored only when the response has the expected shape; otherwise the
        // send still counts as delivered but cannot later be edited.
        if (document.RootElement.TryGetProperty("result", out var result)
            && result.ValueKind == JsonValueKind.Object
            && result.TryGetProperty("message_id", out var messageId)
            && messageId.TryGetInt64(out var messageIdValue))
        {
            pendingReply.TelegramMessageId = messageIdValue;
            // The chat id is saved with the message id because settings may change before the
            // owner answers, and the edit must target the original chat.
            pendingReply.TelegramChatId = settings.TelegramChatId;

            await _pendingReplyService.UpdatePendingReplyAsync(pendingReply);
        }

        return true;
    }

    /// <summary>
    /// Stop the client-side loading spinner on a callback query the webhook has handled
    /// </summary>
    /// <param name="storeId">Store id owning the settings</param>
    /// <param name="callbackQueryId">Id of the callback query</param>
    /// <param name="text">Optional toast shown to the Director (empty for a silent ack)</param>
    /// <returns>A task with a value indicating whether the call landed</returns>
    public async Task<bool> AnswerCallbackQueryAsync(int storeId, string callbackQueryId, string text)
    {
        // Without a callback query id Telegram cannot match the answer, so the call is skipped.
        if (string.IsNullOrWhiteSpace(callbackQueryId))
            return false;

        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
        var botToken = await ResolveBotTokenAsync(storeId, settings, "telegram_webhook");
        if (botToken == null)
            return false;

        var payload = new
        {
            callback_query_id = callbackQueryId,
            text = text ?? string.Empty
        };

        using var document = await PostAsync(storeId, botToken, "answerCallbackQuery", payload, "telegram_webhook");
        return document != null;
    }

    /// <summary>
    /// Replace the approval message with its outcome and drop the keyboard
    /// </summary>
    /// <param name="storeId">Store id owning the settings</param>
    /// <param name="chatId">Chat the message was sent to</param>
    /// <param name="messageId">Message to edit</param>
    /// <param name="text">Replacement text</param>
    /// <returns>A task with a value indicating whether the edit landed</returns>
    public async Task<bool> EditMessageRemoveKeyboardAsync(int storeId, string chatId, long messageId, string text)
    {
        // A zero message id means no message was recorded for the row, so there is nothing to
        // edit.
        if (string.IsNullOrWhiteSpace(chatId) || messageId == 0)
            return false;

        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
        var botToken = await ResolveBotTokenAsync(storeId, settings, "telegram_webhook");
        if (botToken == null)
            return false;

        var payload = new
        {
            chat_id = chatId,
            message_id = messageId,
            text = text ?? string.Empty,
            parse_mode = "HTML",
            disable_web_page_preview = true
        };

        // An omitted reply_markup is what removes the keyboard.
        using var document = await PostAsync(storeId, botToken, "editMessageText", payload, "telegram_webhook");
        return document != null;
    }

    /// <summary>
    /// Register the webhook with Telegram: the receiving URL, the secret Telegram must
    /// echo back on every delivery, and the update types the plugin consumes.
    ///
    /// The secret is a transport header (<c>X-Telegram-Bot-Api-Secret-Token</c>), not
    /// part of the URL. <c>allowed_updates</c> is limited to callback queries.
    /// </summary>
    /// <returns>A task with whether Telegram accepted the webhook and a status code</returns>
    public async Task<(bool ok, string error)> SetWebhookAsync(int storeId, string webhookUrl)
    {
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);

        if (string.IsNullOrWhiteSpace(settings.TelegramBotTokenEncrypted))
            return (false, "no_token");

        if (string.IsNullOrWhiteSpace(settings.TelegramWebhookSecret))
            return (false, "no_secret");

        var botToken = await ResolveBotTokenAsync(storeId, settings, "telegram_webhook");

        if (botToken == null)
            return (false, "token_error");

        var payload = new
        {
            url = webhookUrl,
            secret_token = settings.TelegramWebhookSecret,
            allowed_updates = new[] { "callback_query" }
        };

        using var document = await PostAsync(storeId, botToken, "setWebhook", payload, "telegram_webhook");

        if (document == null)
            return (false, "request_failed");

        // A 2xx response can still carry "ok": false, so the flag is checked explicitly.
        var accepted = document.RootElement.TryGetProperty("ok", out var ok)
            && ok.ValueKind == JsonValueKind.True;

        return (accepted, accepted ? "ok" : "rejected");
    }

    #endregion
}

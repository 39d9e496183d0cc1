/*
 * Handles Telegram bot webhook updates that carry inline-button presses approving or rejecting a
 * pending reply. IsValidSecretAsync checks the shared webhook secret. HandleUpdateAsync parses the
 * raw JSON and reads callback data of the form action:id. It then loads the pending reply and
 * checks that the reply belongs to the store and is still pending. Approving or rejecting answers
 * the callback, edits the original Telegram message to show the outcome without its buttons, and
 * writes an event log entry under the reply's trace id.
 */
using System; using System.Text; using System.Text.Json; using System.Threading.Tasks;
using Nop.Plugin.Misc.InstagramAutomation .Domain; using Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;
namespace Nop.Plugin.Misc.InstagramAutomation.Services;
public class TelegramApprovalWebhookService : ITelegramApprovalWebhookService {
	private const string STEP_TELEGRAM_WEBHOOK = "telegram_webhook", ACTION_APPROVE = "apv", ACTION_REJECT = "rej";
	private readonly IInstagramPendingReplyService _pendingReplyService; private readonly Nop.Services.Localization.ILocalizationService _localizationService;
	private readonly Nop.Plugin.Misc.InstagramAutomation .Services.Notifications.INotificationLanguageResolver _notificationLanguageResolver;
	private readonly Nop.Services.Configuration.ISettingService _settingService; private readonly ISocialEventLogService _eventLogService;
	private readonly Nop.Plugin.Misc.InstagramAutomation .Services.Notifications.ITelegramNotificationService _telegramNotificationService;
	public TelegramApprovalWebhookService(IInstagramPendingReplyService pendingReplyService, Nop.Services.Localization.ILocalizationService localizationService, Nop.Plugin.Misc.InstagramAutomation .Services .Notifications.INotificationLanguageResolver notificationLanguageResolver, Nop.Services .Configuration.ISettingService settingService, ISocialEventLogService eventLogService, Nop.Plugin.Misc.InstagramAutomation .Services.Notifications.ITelegramNotificationService telegramNotificationService) { _pendingReplyService = pendingReplyService; _localizationService = localizationService; _notificationLanguageResolver = notificationLanguageResolver; _settingService = settingService; _eventLogService = eventLogService; _telegramNotificationService = telegramNotificationService; }
	/// <summary>
	/// The data is split at the first colon only, so 'apv:42' gives action apv and id 42. 'apv:4:2'
	/// fails because '4:2' is not an int, and any action other than apv or rej fails. On failure
	/// the action may still be set, so callers must rely on the return value.
	/// </summary>
	private static bool TryParseCallbackData(string data, out string action, out int pendingReplyId) { action = null; pendingReplyId = 0; if (string.IsNullOrWhiteSpace(data)) { return false; } string[] parts = data.Split(':', 2); if (parts.Length != 2) { return false; } action = parts[0]; return (action == ACTION_APPROVE || action == ACTION_REJECT) && int.TryParse(parts[1], out pendingReplyId); }
	/// <summary>
	/// When no Telegram message id or chat id is stored, nothing is edited.
	/// </summary>
	private async Task ResolveTelegramMessageAsync(int storeId, InstagramPendingReply reply, string outcomeText) { if (!reply.TelegramMessageId.HasValue || string.IsNullOrWhiteSpace(reply.TelegramChatId)) { return; } await _telegramNotificationService.EditMessageRemoveKeyboardAsync(storeId, reply.TelegramChatId, reply.TelegramMessageId.Value, outcomeText); }
	/// <summary>
	/// An empty expected or provided secret is always rejected, so with no secret configured every
	/// request fails. FixedTimeEquals compares the UTF-8 bytes in time that does not depend on
	/// where they differ, and byte arrays of different lengths compare as unequal.
	/// </summary>
	public async Task<bool> IsValidSecretAsync(int storeId, string providedSecret) { InstagramAutomationSettings settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId); string expected = settings.TelegramWebhookSecret; if (string.IsNullOrEmpty(expected) || string.IsNullOrEmpty(providedSecret)) { return false; } byte[] expectedBytes = Encoding.UTF8.GetBytes(expected), providedBytes = Encoding.UTF8.GetBytes(providedSecret); return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(expectedBytes, providedBytes); }
	public async Task HandleUpdateAsync(int storeId, string rawBody) {
		// Empty bodies and malformed JSON are dropped silently, with no callback answer.
		if (string.IsNullOrWhiteSpace(rawBody)) { return; }
		JsonDocument document;
		try { document = JsonDocument.Parse(rawBody); } catch (JsonException) { return; }
		using (document) {
			JsonElement root = document.RootElement;
			// Updates that are not callback queries, such as plain messages, are ignored.
			if (!root.TryGetProperty("callback_query", out JsonElement callbackQuery) || callbackQuery.ValueKind != JsonValueKind.Object) { return; }
			string callbackQueryId = callbackQuery.TryGetProperty("id", out JsonElement idElement) ? idElement.GetString() : null, callbackData = callbackQuery.TryGetProperty("data", out JsonElement dataElement) ? dataElement.GetString() : null, actor = null;
			// The actor is the Telegram username, falling back to the first name. It stays null
			// when neither is present and is shown as '-' later.
			if (callbackQuery.TryGetProperty("from", out JsonElement fromElement) && fromElement.ValueKind == JsonValueKind.Object) { actor = fromElement.TryGetProperty("username", out JsonElement usernameElement) ? usernameElement.GetString() : fromElement.TryGetProperty("first_name", out JsonElement firstNameElement) ? firstNameElement.GetString() : null; }
			if (!TryParseCallbackData(callbackData, out string action, out int pendingReplyId)) { await AnswerInvalidAsync(storeId, callbackQueryId); return; }
			InstagramPendingReply reply = await _pendingReplyService.GetPendingReplyByIdAsync(pendingReplyId);
			// A reply from another store gets the same not-found answer as a missing id.
			if (reply == null || reply.StoreId != storeId) { await AnswerInvalidAsync(storeId, callbackQueryId); return; }
			// Any status other than Pending gets the already-resolved answer and leaves the reply
			// unchanged.
			if (reply.Status != PendingReplyStatus.Pending) { await AnswerAlreadyResolvedAsync(storeId, callbackQueryId); return; }
			if (action == ACTION_APPROVE) { await ApproveAsync(storeId, callbackQueryId, reply, actor); } else { await RejectAsync(storeId, callbackQueryId, reply, actor); }
		}
	}
	private async Task AnswerInvalidAsync(int storeId, string callbackQueryId) { int languageId = await _notificationLanguageResolver.GetOwnerLanguageIdAsync(storeId); string text = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.Telegram.Callback.NotFound", languageId); await _telegramNotificationService.AnswerCallbackQueryAsync(storeId, callbackQueryId, text); }
	private async Task AnswerAlreadyResolvedAsync(int storeId, string callbackQueryId) { int languageId = await _notificationLanguageResolver.GetOwnerLanguageIdAsync(storeId); string text = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.Telegram.Callback.AlreadyResolved", languageId); await _telegramNotificationService.AnswerCallbackQueryAsync(storeId, callbackQueryId, text); }
	private async Task ApproveAsync(int storeId, string callbackQueryId, InstagramPendingReply reply, string actor) {
		// The service reports whether the status actually changed. False is handled like an
		// already-resolved reply, which covers a change between the status check above and this
		// call.
		bool updated = await _pendingReplyService.ApproveAsync(reply.Id);
		if (!updated) { await AnswerAlreadyResolvedAsync(storeId, callbackQueryId); return; }
		int languageId = await _notificationLanguageResolver.GetOwnerLanguageIdAsync(storeId);
		string answerText = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.Telegram.Callback.Approved", languageId);
		// The callback is answered before the message edit, so the button press gets its answer
		// even if the later edit fails.
		await _telegramNotificationService.AnswerCallbackQueryAsync(storeId, callbackQueryId, answerText);
		string outcomeTemplate = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.Telegram.Approval.Result.Approved", languageId);
		// The outcome template receives the actor as its first format argument, with '-' when no
		// actor is known.
		await ResolveTelegramMessageAsync(storeId, reply, string.Format(outcomeTemplate, actor ?? "-"));
		await _eventLogService.LogAsync(storeId, reply.TraceId, SocialEventLogLevel.Info, STEP_TELEGRAM_WEBHOOK, $"Reply {reply.Id} approved via Telegram by '{actor ?? "-"}'.", socialAccountId: reply.SocialAccountId);
	}
	private async Task RejectAsync(int storeId, string callbackQueryId, InstagramPendingReply reply, string actor) {
		// Mirrors ApproveAsync, using the rejection call, resource keys and log text.
		bool updated = await _pendingReplyService.RejectAsync(reply.Id);
		if (!updated) { await AnswerAlreadyResolvedAsync(storeId, callbackQueryId); return; }
		int languageId = await _notificationLanguageResolver.GetOwnerLanguageIdAsync(storeId);
		string answerText = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.Telegram.Callback.Rejected", languageId);
		await _telegramNotificationService.AnswerCallbackQueryAsync(storeId, callbackQueryId, answerText);
		string outcomeTemplate = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Notification.Telegram.Approval.Result.Rejected", languageId);
		await ResolveTelegramMessageAsync(storeId, reply, string.Format(outcomeTemplate, actor ?? "-"));
		await _eventLogService.LogAsync(storeId, reply.TraceId, SocialEventLogLevel.Info, STEP_TELEGRAM_WEBHOOK, $"Reply {reply.Id} rejected via Telegram by '{actor ?? "-"}'.", socialAccountId: reply.SocialAccountId);
	}
}

/*
 * Declares the Telegram operations used for each store. These are sending messages and critical
 * alerts, posting an approval request for a pending reply, answering callback queries, removing a
 * message's keyboard, and registering a webhook.
 */
using System.Threading.Tasks;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

public interface ITelegramNotificationService
{
    Task<bool> SendMessageAsync(int storeId, string message);

    Task<bool> SendCriticalAlertAsync(NotificationDigest digest);

    Task<bool> SendApprovalRequestAsync(InstagramPendingReply pendingReply);

    Task<bool> AnswerCallbackQueryAsync(int storeId, string callbackQueryId, string text);

    Task<bool> EditMessageRemoveKeyboardAsync(int storeId, string chatId, long messageId, string text);

    /// <summary>
    /// Returns a tuple, so a failed webhook registration can carry error text alongside the flag.
    /// </summary>
    Task<(bool ok, string error)> SetWebhookAsync(int storeId, string webhookUrl);
}

/*
 * Builds a store's notification digest, sends it, and sends a critical alert over Telegram.
 */
using Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface INotificationDispatcher
{
    Task<NotificationDigest> BuildDigestAsync(int storeId);
    Task DispatchDigestAsync(int storeId);
    Task DispatchCriticalTelegramAlertAsync(int storeId);
}

/*
 * Declares sending a notification digest by push, with success reported as a bool.
 */
using System.Threading.Tasks;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

public interface IPushNotificationService
{
    Task<bool> SendDigestAsync(NotificationDigest digest);
}

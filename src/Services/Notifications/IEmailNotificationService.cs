/*
 * Declares sending a notification digest by email, with success reported as a bool.
 */
using System.Threading.Tasks;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

public interface IEmailNotificationService
{
    Task<bool> SendDigestAsync(NotificationDigest digest);
}

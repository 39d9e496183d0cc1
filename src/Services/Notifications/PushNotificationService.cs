using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

/// <summary>
/// Push notification service.
///
/// No push channel is configured in this build, so this service is an inert no-op
/// that only records the skipped delivery.
/// </summary>
public class PushNotificationService : IPushNotificationService
{
    #region Fields

    private readonly ISocialEventLogService _eventLogService;

    #endregion

    #region Ctor

    public PushNotificationService(ISocialEventLogService eventLogService)
    {
        _eventLogService = eventLogService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Acknowledge the push request without sending anything
    /// </summary>
    /// <param name="digest">Digest content</param>
    /// <returns>Always <c>false</c>; a log entry records the skipped delivery</returns>
    public async Task<bool> SendDigestAsync(NotificationDigest digest)
    {
        // The call is still logged so the skipped push shows up in the event log instead of
        // disappearing silently.
        await _eventLogService.LogAsync(digest.StoreId,
            _eventLogService.GenerateTraceId(),
            SocialEventLogLevel.Info,
            "notify_digest",
            "Push notifications are enabled but the push channel is not configured in this build; the digest was not pushed.");

        // Callers read false as "not delivered", so a digest is never counted as pushed.
        return false;
    }

    #endregion
}

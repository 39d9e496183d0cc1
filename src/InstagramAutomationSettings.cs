using Nop.Core.Configuration;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// Plugin configuration. Secrets are stored encrypted.
/// </summary>
public class InstagramAutomationSettings : ISettings
{
    /// <summary>
    /// Unlike the app secret, the app id is stored as plain text.
    /// </summary>
    public string MetaAppId { get; set; }

    /// <summary>Meta app secret, stored encrypted.</summary>
    public string MetaAppSecretEncrypted { get; set; }

    /// <summary>Webhook verify token, stored encrypted; generated at install.</summary>
    public string WebhookVerifyTokenEncrypted { get; set; }

    /// <summary>
    /// A fresh install overwrites this value with InstagramAutomationDefaults.GraphApiVersion, so
    /// this initializer only takes effect when no stored value exists.
    /// </summary>
    public string GraphApiVersion { get; set; } = InstagramAutomationDefaults.GraphApiVersion;

    // --- Automation task steps ---
    public bool TaskMasterEnabled { get; set; }
    /// <summary>
    /// Each step flag defaults to on, but TaskMasterEnabled defaults to false, so a new install
    /// starts with the task switched off until an owner enables it.
    /// </summary>
    public bool StepProcessEventsEnabled { get; set; } = true;
    public bool StepSendPendingEnabled { get; set; } = true;
    public bool StepRefreshTokenEnabled { get; set; } = true;
    public bool StepExpireConversationsEnabled { get; set; } = true;
    public bool StepNotifyDigestEnabled { get; set; } = true;
    public bool StepNotifyTelegramEnabled { get; set; } = true;

    // --- Messaging ---
    public int MessagePollMinIntervalSeconds { get; set; }
    public bool MessagePollingEnabled { get; set; } = true;
    /// <summary>
    /// This caps how many DMs each account sends per hour. Zero or a negative value is not checked
    /// here.
    /// </summary>
    public int MaxDmPerHourPerAccount { get; set; } = 200;
    /// <summary>
    /// This is the window within which a reply can still be sent. It also serves as the "window"
    /// for MaxFlowPendingPerUserPerWindow.
    /// </summary>
    public int ConversationWindowHours { get; set; } = 24;
    /// <summary>
    /// Keywords are separated by semicolons. The default covers an English word and two Spanish
    /// words.
    /// </summary>
    public string OptOutKeywords { get; set; } = "stop;baja;cancelar";

    // --- Replies ---
    public bool AutoApproveByDefault { get; set; }
    /// <summary>
    /// This limits how many times a held reply is retried before it stops being attempted.
    /// </summary>
    public int MaxPendingReplyAttempts { get; set; } = 5;
    /// <summary>
    /// This is measured in days before the token expires. UpdateAsync stores the default of 10 when
    /// the value is missing.
    /// </summary>
    public int TokenRefreshThresholdDays { get; set; } = 10;
    public string FlowDefaultClosingText { get; set; }

    /// <summary>
    /// Minimum gap in seconds between two structured-flow messages to the same user.
    /// </summary>
    public int FlowMessageCooldownSeconds { get; set; } = 5;

    /// <summary>
    /// Maximum held structured-flow messages per user per conversation window.
    /// </summary>
    public int MaxFlowPendingPerUserPerWindow { get; set; } = 20;

    /// <summary>
    /// Default re-ask timing for structured-flow steps when the customer goes silent.
    /// </summary>
    public int FlowDefaultReaskAfterMinutes { get; set; } = 360;
    /// <summary>
    /// With the defaults, a customer who stays silent is re-asked after 360 minutes, and this is
    /// done at most 2 times.
    /// </summary>
    public int FlowDefaultReaskRetries { get; set; } = 2;

    /// <summary>
    /// Consecutive mismatched replies allowed in a structured flow before re-prompting stops.
    /// </summary>
    public int FlowMismatchMaxReprompts { get; set; } = 2;

    /// <summary>Optional owner notification email (empty = no email notification).</summary>
    public string NotificationEmail { get; set; }

    /// <summary>Notification language.</summary>
    public int NotificationLanguageId { get; set; }

    /// <summary>
    /// Whether notifications are sent by email.
    /// </summary>
    public bool NotifyByEmail { get; set; } = true;

    /// <summary>
    /// Minimum minutes between conversation digest emails.
    /// </summary>
    public int DigestCooldownMinutes { get; set; } = 60;

    /// <summary>Digest schedule mode.</summary>
    public int DigestScheduleModeId { get; set; }

    /// <summary>Anchor date of the digest schedule.</summary>
    public string DigestScheduleAnchorDate { get; set; }

    /// <summary>Digest send time of day.</summary>
    public string DigestTimeOfDay { get; set; } = "09:00";

    /// <summary>N for EveryNDays mode.</summary>
    public int DigestEveryNDays { get; set; } = 1;

    /// <summary>Digest days of week, comma-separated.</summary>
    public string DigestDaysOfWeek { get; set; } = "1,2,3,4,5";

    /// <summary>Minutes after a slot's due time that a send may still happen.</summary>
    public int DigestCatchUpGraceMinutes { get; set; } = 120;

    /// <summary>UTC instant of the last emailed digest.</summary>
    public string DigestLastSentUtc { get; set; }

    /// <summary>Signature of the last emailed digest.</summary>
    public string DigestLastSignature { get; set; }

    /// <summary>
    /// Minutes between reminder mails for an unresolved critical alert.
    /// </summary>
    public int CriticalAlertReminderMinutes { get; set; } = 360;

    /// <summary>Signature of the last critical alert mailed.</summary>
    public string CriticalAlertLastSignature { get; set; }

    /// <summary>UTC instant of the last critical-alert mail.</summary>
    public string CriticalAlertLastSentUtc { get; set; }

    /// <summary>Telegram notifications.</summary>
    public bool NotifyByTelegram { get; set; }
    /// <summary>
    /// UpdateAsync deletes the localized label and hint for this flag, but the property is still
    /// present here.
    /// </summary>
    public bool NotifyByPush { get; set; }
    /// <summary>
    /// The bot token is stored encrypted, but the chat id next to it is stored as plain text.
    /// </summary>
    public string TelegramBotTokenEncrypted { get; set; }
    public string TelegramChatId { get; set; }

    // --- General ---
    public int EventLogRetentionDays { get; set; } = 30;

    /// <summary>
    /// Whether Telegram notifications carry approval buttons.
    /// </summary>
    public bool TelegramApprovalEnabled { get; set; }

    /// <summary>
    /// Per-install secret for Telegram webhook callback authentication; UpdateAsync backfills
    /// it on upgrade.
    /// </summary>
    public string TelegramWebhookSecret { get; set; }

    /// <summary>
    /// License purchase page.
    /// </summary>
    public string LicensePurchaseUrl { get; set; } = "https://license.example";

    /// <summary>
    /// License key, stored per store.
    /// </summary>
    public string LicenseKey { get; set; }
}

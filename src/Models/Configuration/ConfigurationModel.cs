/*
 * Carries the plugin's admin configuration form between controller and view as a nopCommerce
 * model. It holds switches for a task and its steps, message polling, messaging limits,
 * conversation flow defaults, event log retention, digest scheduling, email and Telegram
 * notification settings, and the license key with its status. Most settings sit beside a bool
 * named with an _OverrideForStore suffix. Together with ActiveStoreScopeConfiguration, these flags
 * follow nopCommerce's multi-store pattern of marking which values are set for the selected store
 * instead of being inherited. The select lists and the license status object are view data
 * supplied alongside the bound values.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Plugin.Misc.InstagramAutomation.Models.License;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.ComponentModel.DataAnnotations;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Configuration;

/// <summary>
/// Because this is a record, two instances compare equal when all their property values match. The
/// base BaseNopModel must itself be a record for this declaration to compile.
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// Holds the store whose settings the form shows. Under the nopCommerce convention, 0 means the
    /// shared all-stores scope, where the override flags below have no effect.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.TaskMasterEnabled")]
    public bool TaskMasterEnabled { get; set; }
    /// <summary>
    /// Bound from the per-store override checkbox next to the value above. Every later
    /// _OverrideForStore property works the same way for the setting just before it.
    /// </summary>
    public bool TaskMasterEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.StepProcessEventsEnabled")]
    public bool StepProcessEventsEnabled { get; set; }
    public bool StepProcessEventsEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.StepSendPendingEnabled")]
    public bool StepSendPendingEnabled { get; set; }
    public bool StepSendPendingEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.StepRefreshTokenEnabled")]
    public bool StepRefreshTokenEnabled { get; set; }
    public bool StepRefreshTokenEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.StepExpireConversationsEnabled")]
    public bool StepExpireConversationsEnabled { get; set; }
    public bool StepExpireConversationsEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.StepNotifyDigestEnabled")]
    public bool StepNotifyDigestEnabled { get; set; }
    public bool StepNotifyDigestEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.StepNotifyTelegramEnabled")]
    public bool StepNotifyTelegramEnabled { get; set; }
    public bool StepNotifyTelegramEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.MessagePollingEnabled")]
    public bool MessagePollingEnabled { get; set; }
    public bool MessagePollingEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.MessagePollMinIntervalSeconds")]
    public int MessagePollMinIntervalSeconds { get; set; }
    public bool MessagePollMinIntervalSeconds_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.GraphApiVersion")]
    public string? GraphApiVersion { get; set; }
    public bool GraphApiVersion_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.AutoApproveByDefault")]
    public bool AutoApproveByDefault { get; set; }
    public bool AutoApproveByDefault_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.MaxDmPerHourPerAccount")]
    public int MaxDmPerHourPerAccount { get; set; }
    public bool MaxDmPerHourPerAccount_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.ConversationWindowHours")]
    public int ConversationWindowHours { get; set; }
    public bool ConversationWindowHours_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.OptOutKeywords")]
    public string? OptOutKeywords { get; set; }
    public bool OptOutKeywords_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.MaxPendingReplyAttempts")]
    public int MaxPendingReplyAttempts { get; set; }
    public bool MaxPendingReplyAttempts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.TokenRefreshThresholdDays")]
    public int TokenRefreshThresholdDays { get; set; }
    public bool TokenRefreshThresholdDays_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.FlowMessageCooldownSeconds")]
    public int FlowMessageCooldownSeconds { get; set; }
    public bool FlowMessageCooldownSeconds_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.MaxFlowPendingPerUserPerWindow")]
    public int MaxFlowPendingPerUserPerWindow { get; set; }
    public bool MaxFlowPendingPerUserPerWindow_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.FlowDefaultReaskAfterMinutes")]
    public int FlowDefaultReaskAfterMinutes { get; set; }
    public bool FlowDefaultReaskAfterMinutes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.FlowDefaultReaskRetries")]
    public int FlowDefaultReaskRetries { get; set; }
    public bool FlowDefaultReaskRetries_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.FlowMismatchMaxReprompts")]
    public int FlowMismatchMaxReprompts { get; set; }
    public bool FlowMismatchMaxReprompts_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.FlowDefaultClosingText")]
    public string? FlowDefaultClosingText { get; set; }
    public bool FlowDefaultClosingText_OverrideForStore { get; set; }

    /// <summary>
    /// Unlike the setting fields around it, this property has neither a display resource nor an
    /// override flag.
    /// </summary>
    public bool ConversationCardRendered { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.EventLogRetentionDays")]
    public int EventLogRetentionDays { get; set; }
    public bool EventLogRetentionDays_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.NotifyByEmail")]
    public bool NotifyByEmail { get; set; }
    public bool NotifyByEmail_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestScheduleMode")]
    public int DigestScheduleModeId { get; set; }
    public bool DigestScheduleModeId_OverrideForStore { get; set; }
    /// <summary>
    /// This property is nullable and has no initializer. A view that renders it has to cope with
    /// null when the controller leaves it unset.
    /// </summary>
    public SelectList? AvailableDigestScheduleModes { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestCooldownMinutes")]
    public int DigestCooldownMinutes { get; set; }
    public bool DigestCooldownMinutes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestTimeOfDay")]
    public string? DigestTimeOfDay { get; set; }
    public bool DigestTimeOfDay_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestEveryNDays")]
    public int DigestEveryNDays { get; set; }
    public bool DigestEveryNDays_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestCatchUpGraceMinutes")]
    public int DigestCatchUpGraceMinutes { get; set; }
    public bool DigestCatchUpGraceMinutes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestDaysOfWeek")]
    public string? DigestDaysOfWeek { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestDayMon")]
    public bool DigestDayMon { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestDayTue")]
    public bool DigestDayTue { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestDayWed")]
    public bool DigestDayWed { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestDayThu")]
    public bool DigestDayThu { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestDayFri")]
    public bool DigestDayFri { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestDaySat")]
    public bool DigestDaySat { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.DigestDaySun")]
    public bool DigestDaySun { get; set; }

    /// <summary>
    /// A single flag covers DigestDaysOfWeek and all seven day checkboxes. The days are therefore
    /// overridden or inherited for a store as one group.
    /// </summary>
    public bool DigestDaysOfWeek_OverrideForStore { get; set; }

    /// <summary>
    /// This property has no display resource and no override flag, so it is text for the page
    /// rather than a stored per-store setting.
    /// </summary>
    public string? NextDigestText { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.NotifyByTelegram")]
    public bool NotifyByTelegram { get; set; }
    public bool NotifyByTelegram_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.TelegramBotToken")]
    [DataType(DataType.Password)]
    [NoTrim]
    public string? TelegramBotToken { get; set; }
    public bool TelegramBotToken_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.TelegramChatId")]
    public string? TelegramChatId { get; set; }
    public bool TelegramChatId_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.TelegramApprovalEnabled")]
    public bool TelegramApprovalEnabled { get; set; }
    public bool TelegramApprovalEnabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.CriticalAlertReminderMinutes")]
    public int CriticalAlertReminderMinutes { get; set; }
    public bool CriticalAlertReminderMinutes_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.NotificationEmail")]
    public string? NotificationEmail { get; set; }
    public bool NotificationEmail_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Fields.NotificationLanguage")]
    public int NotificationLanguageId { get; set; }
    public bool NotificationLanguageId_OverrideForStore { get; set; }
    /// <summary>
    /// This list is initialized empty so that it is never null on a new instance.
    /// NotificationLanguageId is expected to match the value of one of its items.
    /// </summary>
    public IList<SelectListItem> AvailableNotificationLanguages { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.License.Fields.LicenseKey")]
    [NoTrim]
    public string? LicenseKey { get; set; }

    /// <summary>
    /// This is created on construction, so a view can read its members without a null check unless
    /// code replaces it with null.
    /// </summary>
    public LicenseStatusModel License { get; set; } = new();
}

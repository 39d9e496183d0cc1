/*
 * Serves the plugin's admin configuration page, where settings are read into a form model, saved
 * back per store scope, reset to defaults, and where the license and Telegram integration are
 * managed. Every action first resolves the active store scope and loads the settings object for
 * it; the GET Configure action then builds the model, and each POST action ends by calling that
 * same GET action so the page is re-rendered from freshly stored values. Small static helpers
 * convert the weekly digest schedule between seven checkbox flags and a comma-separated list of
 * day numbers, and normalize the digest time of day. Saves defer cache clearing until every
 * setting has been written, then clear the setting cache once, and clear the license cache too
 * wherever the license key may have changed.
 */
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Licensing;
using Nop.Plugin.Misc.InstagramAutomation.Models.Configuration;
using Nop.Plugin.Misc.InstagramAutomation.Models.License;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;
using Nop.Services.Configuration;
using Nop.Services.Extensions;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

/// <summary>
/// Restricts the controller to the admin area and admin users; the automatic antiforgery check
/// covers the POST actions, including the JSON Telegram endpoints that carry no explicit token
/// attribute.
/// </summary>
[AutoValidateAntiforgeryToken]
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
public class InstagramConfigurationController : BasePluginController
{
    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly IDigestScheduleEvaluator _digestScheduleEvaluator;
    private readonly IEncryptionService _encryptionService;
    private readonly IInstagramAutomationService _automationService;
    private readonly ILanguageService _languageService;
    private readonly ILocalizationService _localizationService;
    private readonly ILogger _logger;
    private readonly IInstagramAutomationLicenseService _licenseService;
    private readonly INotificationService _notificationService;
    private readonly ISettingService _settingService;
    private readonly Nop.Core.IStoreContext _storeContext;
    private readonly ITelegramNotificationService _telegramNotificationService;
    private readonly Nop.Core.IWebHelper _webHelper;

    /// <summary>
    /// The constructor only stores its injected services; it does no work of its own, so every
    /// dependency is used lazily by the actions below.
    /// </summary>
    public InstagramConfigurationController(
        IDateTimeHelper dateTimeHelper,
        IDigestScheduleEvaluator digestScheduleEvaluator,
        IEncryptionService encryptionService,
        IInstagramAutomationService automationService,
        ILanguageService languageService,
        ILocalizationService localizationService,
        ILogger logger,
        IInstagramAutomationLicenseService licenseService,
        INotificationService notificationService,
        ISettingService settingService,
        Nop.Core.IStoreContext storeContext,
        ITelegramNotificationService telegramNotificationService,
        Nop.Core.IWebHelper webHelper)
    {
        _dateTimeHelper = dateTimeHelper;
        _digestScheduleEvaluator = digestScheduleEvaluator;
        _encryptionService = encryptionService;
        _automationService = automationService;
        _languageService = languageService;
        _localizationService = localizationService;
        _logger = logger;
        _licenseService = licenseService;
        _notificationService = notificationService;
        _settingService = settingService;
        _storeContext = storeContext;
        _telegramNotificationService = telegramNotificationService;
        _webHelper = webHelper;
    }

    #region Schedule day-of-week helpers

    /// <summary>
    /// Turns a stored day list into a set of days using the .NET DayOfWeek numbering, where Sunday
    /// is 0 and Saturday is 6. Entries are trimmed and empty ones are dropped, and entries that are
    /// not integers or fall outside 0 to 6 are skipped silently, so " 1, 3,x,9" yields Monday and
    /// Wednesday. A null, empty or blank string gives an empty set, which leaves every day checkbox
    /// unticked.
    /// </summary>
    private static HashSet<DayOfWeek> ParseDaysOfWeek(string csv)
    {
        var days = new HashSet<DayOfWeek>();
        if (string.IsNullOrWhiteSpace(csv))
            return days;

        foreach (var token in csv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var day) && day is >= 0 and <= 6)
                days.Add((DayOfWeek)day);

        return days;
    }

    /// <summary>
    /// Builds the stored list from the seven checkboxes in Sunday-to-Saturday order, so ticking
    /// Monday and Friday gives "1,5". With nothing ticked the result is an empty string, which
    /// ParseDaysOfWeek reads back as an empty set.
    /// </summary>
    private static string BuildDaysOfWeekCsv(ConfigurationModel model)
    {
        var days = new List<int>();
        if (model.DigestDaySun) days.Add((int)DayOfWeek.Sunday);
        if (model.DigestDayMon) days.Add((int)DayOfWeek.Monday);
        if (model.DigestDayTue) days.Add((int)DayOfWeek.Tuesday);
        if (model.DigestDayWed) days.Add((int)DayOfWeek.Wednesday);
        if (model.DigestDayThu) days.Add((int)DayOfWeek.Thursday);
        if (model.DigestDayFri) days.Add((int)DayOfWeek.Friday);
        if (model.DigestDaySat) days.Add((int)DayOfWeek.Saturday);
        return string.Join(',', days);
    }

    /// <summary>
    /// Accepts only text that parses with the invariant "hh:mm" pattern after trimming, and
    /// re-formats it in the same pattern, so " 18:05 " is stored as "18:05". Null, blank or
    /// unparsable input falls back to "09:00" rather than being rejected, so a bad entry never
    /// blocks the rest of the save.
    /// </summary>
    private static string NormalizeTimeOfDay(string value)
    {
        if (!string.IsNullOrWhiteSpace(value) && TimeSpan.TryParseExact(value.Trim(), "hh\\:mm", CultureInfo.InvariantCulture, out var parsed)
            && parsed >= TimeSpan.Zero && parsed < TimeSpan.FromDays(1))
            return parsed.ToString("hh\\:mm", CultureInfo.InvariantCulture);

        return "09:00";
    }

    private async Task<string> BuildNextDigestTextAsync(InstagramAutomationSettings settings)
    {
        // The evaluator returns the next occurrence in UTC — project it into store time for display.
        var nextUtc = _digestScheduleEvaluator.GetNextOccurrenceUtc(settings, DateTime.UtcNow);
        // When the evaluator finds no upcoming occurrence, for example when no schedule applies,
        // the page shows no next-digest text at all instead of a placeholder date.
        if (nextUtc is null)
            return string.Empty;

        // The result is marked as UTC before conversion so the helper treats it as UTC no matter
        // what Kind the evaluator returned, then shifted into the store's default time zone rather
        // than the current user's.
        var nextLocal = _dateTimeHelper.ConvertToUserTime(DateTime.SpecifyKind(nextUtc.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, _dateTimeHelper.DefaultStoreTimeZone);
        var format = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.NextDigest.Format");
        // The localized resource supplies the layout; the converted date is passed as its only
        // argument and formatted with the current culture.
        return string.Format(CultureInfo.CurrentCulture, format, nextLocal);
    }

    private async Task PrepareNotificationLanguagesAsync(ConfigurationModel model)
    {
        // The first entry always means "use the store's default language".
        model.AvailableNotificationLanguages.Add(new SelectListItem
        {
            Text = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Fields.NotificationLanguage.StoreDefault"),
            Value = "0",
            Selected = model.NotificationLanguageId == 0
        });

        // The store scope is passed as a filter, so the list offers only the languages for that
        // scope. A saved language id that matches no listed entry leaves nothing selected.
        foreach (var language in await _languageService.GetAllLanguagesAsync(false, model.ActiveStoreScopeConfiguration))
        {
            model.AvailableNotificationLanguages.Add(new SelectListItem
            {
                Text = language.Name,
                Value = language.Id.ToString(),
                Selected = model.NotificationLanguageId == language.Id
            });
        }
    }

    #endregion

    /// <summary>
    /// Builds the configuration page for the active store scope. Scope 0 loads the all-stores
    /// values; a store id loads values in which store-specific entries override the shared ones.
    /// </summary>
    [CheckPermission(InstagramPermissionConfigManager.CONFIGURATION)]
    public async Task<IActionResult> Configure()
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);

        // Copies stored settings into the form one field to one field. The three conversation
        // re-ask fields substitute defaults for stored values outside their accepted range: 0
        // minutes shows as 360, 0 retries shows as 2, and a negative mismatch limit shows as 2,
        // while 0 mismatch re-prompts is kept as 0.
        var model = new ConfigurationModel
        {
            ActiveStoreScopeConfiguration = storeId,
            TaskMasterEnabled = settings.TaskMasterEnabled,
            StepProcessEventsEnabled = settings.StepProcessEventsEnabled,
            StepSendPendingEnabled = settings.StepSendPendingEnabled,
            StepRefreshTokenEnabled = settings.StepRefreshTokenEnabled,
            StepExpireConversationsEnabled = settings.StepExpireConversationsEnabled,
            StepNotifyDigestEnabled = settings.StepNotifyDigestEnabled,
            StepNotifyTelegramEnabled = settings.StepNotifyTelegramEnabled,
            MessagePollingEnabled = settings.MessagePollingEnabled,
            MessagePollMinIntervalSeconds = settings.MessagePollMinIntervalSeconds,
            GraphApiVersion = settings.GraphApiVersion,
            AutoApproveByDefault = settings.AutoApproveByDefault,
            MaxDmPerHourPerAccount = settings.MaxDmPerHourPerAccount,
            ConversationWindowHours = settings.ConversationWindowHours,
            OptOutKeywords = settings.OptOutKeywords,
            MaxPendingReplyAttempts = settings.MaxPendingReplyAttempts,
            TokenRefreshThresholdDays = settings.TokenRefreshThresholdDays,
            FlowMessageCooldownSeconds = settings.FlowMessageCooldownSeconds,
            MaxFlowPendingPerUserPerWindow = settings.MaxFlowPendingPerUserPerWindow,
            FlowDefaultReaskAfterMinutes = settings.FlowDefaultReaskAfterMinutes > 0 ? settings.FlowDefaultReaskAfterMinutes : 360,
            FlowDefaultReaskRetries = settings.FlowDefaultReaskRetries > 0 ? settings.FlowDefaultReaskRetries : 2,
            FlowMismatchMaxReprompts = settings.FlowMismatchMaxReprompts >= 0 ? settings.FlowMismatchMaxReprompts : 2,
            FlowDefaultClosingText = settings.FlowDefaultClosingText,
            EventLogRetentionDays = settings.EventLogRetentionDays,
            NotifyByEmail = settings.NotifyByEmail,
            DigestScheduleModeId = settings.DigestScheduleModeId,
            DigestCooldownMinutes = settings.DigestCooldownMinutes,
            DigestTimeOfDay = settings.DigestTimeOfDay,
            DigestEveryNDays = settings.DigestEveryNDays,
            DigestCatchUpGraceMinutes = settings.DigestCatchUpGraceMinutes,
            NotifyByTelegram = settings.NotifyByTelegram,
            NotificationEmail = settings.NotificationEmail,
            NotificationLanguageId = settings.NotificationLanguageId,
            TelegramChatId = settings.TelegramChatId,
            TelegramApprovalEnabled = settings.TelegramApprovalEnabled,
            CriticalAlertReminderMinutes = settings.CriticalAlertReminderMinutes,
            License = await BuildLicenseStatusModelAsync(settings)
        };
        // The stored integer is cast to the schedule enum so the select list can mark the saved
        // mode as selected.
        model.AvailableDigestScheduleModes = await ((DigestScheduleMode)settings.DigestScheduleModeId).ToSelectListAsync();
        await PrepareNotificationLanguagesAsync(model);

        // Weekly schedule: stored as a Sunday-based CSV
        var days = ParseDaysOfWeek(settings.DigestDaysOfWeek);
        model.DigestDaySun = days.Contains(DayOfWeek.Sunday);
        model.DigestDayMon = days.Contains(DayOfWeek.Monday);
        model.DigestDayTue = days.Contains(DayOfWeek.Tuesday);
        model.DigestDayWed = days.Contains(DayOfWeek.Wednesday);
        model.DigestDayThu = days.Contains(DayOfWeek.Thursday);
        model.DigestDayFri = days.Contains(DayOfWeek.Friday);
        model.DigestDaySat = days.Contains(DayOfWeek.Saturday);

        // Computed from the stored settings, not from the form, so after a save the text reflects
        // the schedule that was just persisted.
        model.NextDigestText = await BuildNextDigestTextAsync(settings);

        // The per-store override flags only mean something when a specific store is in scope; with
        // scope 0 they keep their default values and the view gets no store-specific markers.
        if (storeId > 0)
        {
            model.TaskMasterEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.TaskMasterEnabled, storeId);
            model.StepProcessEventsEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.StepProcessEventsEnabled, storeId);
            model.StepSendPendingEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.StepSendPendingEnabled, storeId);
            model.StepRefreshTokenEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.StepRefreshTokenEnabled, storeId);
            model.StepExpireConversationsEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.StepExpireConversationsEnabled, storeId);
            model.StepNotifyDigestEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.StepNotifyDigestEnabled, storeId);
            model.StepNotifyTelegramEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.StepNotifyTelegramEnabled, storeId);
            model.MessagePollingEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MessagePollingEnabled, storeId);
            model.MessagePollMinIntervalSeconds_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MessagePollMinIntervalSeconds, storeId);
            model.GraphApiVersion_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.GraphApiVersion, storeId);
            model.AutoApproveByDefault_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.AutoApproveByDefault, storeId);
            model.MaxDmPerHourPerAccount_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MaxDmPerHourPerAccount, storeId);
            model.ConversationWindowHours_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ConversationWindowHours, storeId);
            model.OptOutKeywords_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.OptOutKeywords, storeId);
            model.MaxPendingReplyAttempts_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MaxPendingReplyAttempts, storeId);
            model.TokenRefreshThresholdDays_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.TokenRefreshThresholdDays, storeId);
            model.FlowMessageCooldownSeconds_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FlowMessageCooldownSeconds, storeId);
            model.MaxFlowPendingPerUserPerWindow_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MaxFlowPendingPerUserPerWindow, storeId);
            model.FlowDefaultReaskAfterMinutes_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FlowDefaultReaskAfterMinutes, storeId);
            model.FlowDefaultReaskRetries_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FlowDefaultReaskRetries, storeId);
            model.FlowMismatchMaxReprompts_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FlowMismatchMaxReprompts, storeId);
            model.FlowDefaultClosingText_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.FlowDefaultClosingText, storeId);
            model.EventLogRetentionDays_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EventLogRetentionDays, storeId);
            model.NotifyByEmail_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.NotifyByEmail, storeId);
            model.DigestScheduleModeId_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DigestScheduleModeId, storeId);
            model.DigestCooldownMinutes_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DigestCooldownMinutes, storeId);
            model.DigestTimeOfDay_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DigestTimeOfDay, storeId);
            model.DigestEveryNDays_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DigestEveryNDays, storeId);
            model.DigestDaysOfWeek_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DigestDaysOfWeek, storeId);
            model.DigestCatchUpGraceMinutes_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.DigestCatchUpGraceMinutes, storeId);
            model.NotifyByTelegram_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.NotifyByTelegram, storeId);
            model.NotificationEmail_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.NotificationEmail, storeId);
            model.NotificationLanguageId_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.NotificationLanguageId, storeId);
            // The bot token flag checks the encrypted setting, since the plain token is never
            // stored and is never placed in the model for display.
            model.TelegramBotToken_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.TelegramBotTokenEncrypted, storeId);
            model.TelegramChatId_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.TelegramChatId, storeId);
            model.TelegramApprovalEnabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.TelegramApprovalEnabled, storeId);
            model.CriticalAlertReminderMinutes_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.CriticalAlertReminderMinutes, storeId);
        }

        // The full view path is given explicitly because plugin views live outside the default
        // view locations the framework searches.
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramConfiguration/Configure.cshtml", model);
    }

    /// <summary>
    /// Writes the posted form into the settings of the active store scope and persists each value
    /// with its own per-store override flag.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    [CheckPermission(InstagramPermissionConfigManager.CONFIGURATION)]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // On a validation failure nothing is saved; the GET action renders the page from the
        // stored settings, not from the posted values.
        if (!ModelState.IsValid)
            return await Configure();

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Settings are reloaded for the scope instead of built from the model alone, so values
        // that this form leaves out, such as the license key, webhook secrets and the schedule
        // anchor date, keep their stored values.
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);

        settings.TaskMasterEnabled = model.TaskMasterEnabled;
        settings.StepProcessEventsEnabled = model.StepProcessEventsEnabled;
        settings.StepSendPendingEnabled = model.StepSendPendingEnabled;
        settings.StepRefreshTokenEnabled = model.StepRefreshTokenEnabled;
        settings.StepExpireConversationsEnabled = model.StepExpireConversationsEnabled;
        settings.StepNotifyDigestEnabled = model.StepNotifyDigestEnabled;
        settings.StepNotifyTelegramEnabled = model.StepNotifyTelegramEnabled;
        settings.MessagePollingEnabled = model.MessagePollingEnabled;
        settings.MessagePollMinIntervalSeconds = model.MessagePollMinIntervalSeconds;
        settings.GraphApiVersion = model.GraphApiVersion;
        settings.AutoApproveByDefault = model.AutoApproveByDefault;
        settings.MaxDmPerHourPerAccount = model.MaxDmPerHourPerAccount;
        settings.ConversationWindowHours = model.ConversationWindowHours;
        settings.OptOutKeywords = model.OptOutKeywords;
        settings.MaxPendingReplyAttempts = model.MaxPendingReplyAttempts;
        settings.TokenRefreshThresholdDays = model.TokenRefreshThresholdDays;
        settings.FlowMessageCooldownSeconds = model.FlowMessageCooldownSeconds;
        settings.MaxFlowPendingPerUserPerWindow = model.MaxFlowPendingPerUserPerWindow;
        // The conversation defaults are written only when the form reports that their section was
        // rendered; otherwise the posted zeros would overwrite the stored values. When written
        // they are clamped, so 50000 re-ask minutes becomes 43200 and 0 retries becomes 1, while 0
        // mismatch re-prompts stays 0.
        if (model.ConversationCardRendered)
        {
            settings.FlowDefaultReaskAfterMinutes = Math.Clamp(model.FlowDefaultReaskAfterMinutes, 1, 43200);
            settings.FlowDefaultReaskRetries = Math.Clamp(model.FlowDefaultReaskRetries, 1, 10);
            settings.FlowMismatchMaxReprompts = Math.Clamp(model.FlowMismatchMaxReprompts, 0, 10);
            settings.FlowDefaultClosingText = model.FlowDefaultClosingText;
        }
        settings.EventLogRetentionDays = model.EventLogRetentionDays;
        settings.NotifyByEmail = model.NotifyByEmail;
        settings.DigestScheduleModeId = model.DigestScheduleModeId;
        settings.DigestCooldownMinutes = model.DigestCooldownMinutes;
        settings.DigestTimeOfDay = NormalizeTimeOfDay(model.DigestTimeOfDay);
        // An interval below one day is raised to 1, so 0 or a negative entry means every day; a
        // negative catch-up grace on the next line becomes 0.
        settings.DigestEveryNDays = Math.Max(1, model.DigestEveryNDays);
        settings.DigestCatchUpGraceMinutes = Math.Max(0, model.DigestCatchUpGraceMinutes);
        // The day list is rebuilt from the checkboxes on every save, whatever schedule mode is
        // selected, so switching modes keeps the chosen days.
        settings.DigestDaysOfWeek = BuildDaysOfWeekCsv(model);

        // First save under an every-N-days schedule anchors the cycle to the current local date.
        if (model.DigestScheduleModeId == (int)DigestScheduleMode.EveryNDays && string.IsNullOrWhiteSpace(settings.DigestScheduleAnchorDate))
        {
            // The anchor is the store-local calendar date, not the UTC date, so near midnight it
            // can differ from the UTC date by one day. Because the block runs only while the
            // anchor is blank, later saves keep the original cycle start.
            var todayLocal = _dateTimeHelper.ConvertToUserTime(DateTime.UtcNow, TimeZoneInfo.Utc, _dateTimeHelper.DefaultStoreTimeZone).Date;
            settings.DigestScheduleAnchorDate = todayLocal.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        settings.NotifyByTelegram = model.NotifyByTelegram;
        settings.NotificationEmail = model.NotificationEmail;
        settings.NotificationLanguageId = model.NotificationLanguageId;
        settings.TelegramChatId = model.TelegramChatId;
        settings.TelegramApprovalEnabled = model.TelegramApprovalEnabled;
        settings.CriticalAlertReminderMinutes = model.CriticalAlertReminderMinutes;
        // A blank token field means "keep the current token": the encrypted value is replaced only
        // when a new token is typed, and the plain text is never stored.
        if (!string.IsNullOrWhiteSpace(model.TelegramBotToken))
            settings.TelegramBotTokenEncrypted = _encryptionService.EncryptText(model.TelegramBotToken);

        // For each property the framework writes the value for the store when the override flag is
        // set or the scope is 0, and otherwise deletes the store-specific row so the store falls
        // back to the shared value. The last argument skips clearing the cache on each call; a
        // single clear follows after all the writes.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TaskMasterEnabled, model.TaskMasterEnabled_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.StepProcessEventsEnabled, model.StepProcessEventsEnabled_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.StepSendPendingEnabled, model.StepSendPendingEnabled_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.StepRefreshTokenEnabled, model.StepRefreshTokenEnabled_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.StepExpireConversationsEnabled, model.StepExpireConversationsEnabled_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.StepNotifyDigestEnabled, model.StepNotifyDigestEnabled_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.StepNotifyTelegramEnabled, model.StepNotifyTelegramEnabled_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MessagePollingEnabled, model.MessagePollingEnabled_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MessagePollMinIntervalSeconds, model.MessagePollMinIntervalSeconds_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.GraphApiVersion, model.GraphApiVersion_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AutoApproveByDefault, model.AutoApproveByDefault_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MaxDmPerHourPerAccount, model.MaxDmPerHourPerAccount_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ConversationWindowHours, model.ConversationWindowHours_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.OptOutKeywords, model.OptOutKeywords_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MaxPendingReplyAttempts, model.MaxPendingReplyAttempts_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TokenRefreshThresholdDays, model.TokenRefreshThresholdDays_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FlowMessageCooldownSeconds, model.FlowMessageCooldownSeconds_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MaxFlowPendingPerUserPerWindow, model.MaxFlowPendingPerUserPerWindow_OverrideForStore, storeId, false);
        // Mirrors the earlier guard, so when the section was not rendered the store-specific rows
        // for these fields are neither written nor deleted.
        if (model.ConversationCardRendered)
        {
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FlowDefaultReaskAfterMinutes, model.FlowDefaultReaskAfterMinutes_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FlowDefaultReaskRetries, model.FlowDefaultReaskRetries_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FlowMismatchMaxReprompts, model.FlowMismatchMaxReprompts_OverrideForStore, storeId, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.FlowDefaultClosingText, model.FlowDefaultClosingText_OverrideForStore, storeId, false);
        }
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EventLogRetentionDays, model.EventLogRetentionDays_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.NotifyByEmail, model.NotifyByEmail_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DigestScheduleModeId, model.DigestScheduleModeId_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DigestCooldownMinutes, model.DigestCooldownMinutes_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DigestTimeOfDay, model.DigestTimeOfDay_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DigestEveryNDays, model.DigestEveryNDays_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DigestDaysOfWeek, model.DigestDaysOfWeek_OverrideForStore, storeId, false);
        // The anchor date has no override flag of its own and is kept or removed together with the
        // days-of-week override flag.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DigestScheduleAnchorDate, model.DigestDaysOfWeek_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.DigestCatchUpGraceMinutes, model.DigestCatchUpGraceMinutes_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.NotifyByTelegram, model.NotifyByTelegram_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.NotificationEmail, model.NotificationEmail_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.NotificationLanguageId, model.NotificationLanguageId_OverrideForStore, storeId, false);
        // The encrypted token follows the token override flag, so clearing that flag for a store
        // removes its own token even if no new token was typed.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TelegramBotTokenEncrypted, model.TelegramBotToken_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TelegramChatId, model.TelegramChatId_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TelegramApprovalEnabled, model.TelegramApprovalEnabled_OverrideForStore, storeId, false);
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.CriticalAlertReminderMinutes, model.CriticalAlertReminderMinutes_OverrideForStore, storeId, false);
        // Without this single clear, later reads could still return the cached values from before
        // the save, including the Configure call below.
        await _settingService.ClearCacheAsync();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
        // The page is rendered directly rather than redirected, so the success notice and the
        // reloaded settings appear in the same response.
        return await Configure();
    }

    /// <summary>
    /// Sends a localized test message to the configured Telegram chat and answers with JSON holding
    /// a success flag and a localized message, for use by page script.
    /// </summary>
    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.CONFIGURATION)]
    public async Task<IActionResult> TestTelegram()
    {
        try
        {
            var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
            // Both the stored encrypted token and the chat id must be present; the check is on
            // stored values, so a token typed into the form but not yet saved does not count.
            if (string.IsNullOrWhiteSpace(settings.TelegramBotTokenEncrypted) || string.IsNullOrWhiteSpace(settings.TelegramChatId))
                return Json(new { success = false, message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Configuration.TestTelegram.NotConfigured") });

            var message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Configuration.TestTelegram.TestMessage");
            // Only the store id is passed; the notification service receives no token or chat id
            // from here.
            var sent = await _telegramNotificationService.SendMessageAsync(storeId, message);

            return Json(new
            {
                success = sent,
                message = await _localizationService.GetResourceAsync(sent
                    ? "Plugins.Misc.InstagramAutomation.Configuration.TestTelegram.Sent"
                    : "Plugins.Misc.InstagramAutomation.Configuration.TestTelegram.Failed")
            });
        }
        catch (Exception ex)
        {
            // Any exception becomes a failed JSON answer rather than an error page; only the
            // exception message is logged, not the stack trace.
            await _logger.ErrorAsync($"Instagram Automation: the Telegram test message failed: {ex.Message}.");
            return Json(new { success = false, message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Configuration.TestTelegram.Failed") });
        }
    }

    /// <summary>
    /// Points Telegram at this store's webhook endpoint and reports the outcome as JSON in the same
    /// shape as TestTelegram.
    /// </summary>
    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.CONFIGURATION)]
    public async Task<IActionResult> RegisterTelegramWebhook()
    {
        try
        {
            var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
            // Only the bot token is required here; unlike the test message, no chat id is needed
            // to register a webhook.
            if (string.IsNullOrWhiteSpace(settings.TelegramBotTokenEncrypted))
                return Json(new
                {
                    success = false,
                    message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Configuration.RegisterWebhook.NotConfigured")
                });

            // The trailing slash is trimmed so that exactly one slash separates the store location
            // from the webhook path.
            var storeLocation = _webHelper.GetStoreLocation().TrimEnd('/');
            var webhookUrl = $"{storeLocation}/{InstagramAutomationDefaults.TelegramWebhookPath}";
            // The second value returned by the service is discarded; only the success flag decides
            // which message is shown.
            var (success, _) = await _telegramNotificationService.SetWebhookAsync(storeId, webhookUrl);

            // The success text receives the registered URL as its format argument, so the admin
            // can see exactly which address was sent to Telegram.
            var message = success
                ? string.Format(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Configuration.RegisterWebhook.Success"), webhookUrl)
                : await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Configuration.RegisterWebhook.Failed");

            return Json(new { success, message });
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"Instagram Automation: registering the Telegram webhook failed: {ex.Message}.");
            return Json(new
            {
                success = false,
                message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Configuration.RegisterWebhook.Failed")
            });
        }
    }

    /// <summary>
    /// Stores the license key and reports its validity through a page notification, then re-renders
    /// the page.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    [CheckPermission(InstagramPermissionConfigManager.CONFIGURATION)]
    public async Task<IActionResult> SaveLicense(LicenseInputModel model)
    {
        // The license key is always read and written for scope 0, whatever store is being
        // configured, so one key applies to every store.
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(0);
        // A null key is stored as an empty string, and surrounding whitespace is removed before
        // saving.
        settings.LicenseKey = (model.LicenseKey ?? string.Empty).Trim();
        await _settingService.SaveSettingAsync(settings, x => x.LicenseKey, 0);
        await _settingService.ClearCacheAsync();
        // The license cache is cleared after the setting cache so the status check below reads the
        // newly saved key instead of a cached result.
        _licenseService.InvalidateCache();

        var status = await _licenseService.GetStatusAsync();
        // Three outcomes: a valid license shows success, a signed license that does not apply here
        // shows a warning, and anything else shows an error.
        if (status.IsValid)
        {
            // A (new) license always starts from clean trial artifacts
            try
            {
                var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
                // Runs only for a valid license. A failure is logged and swallowed, so the key
                // stays saved and the success notice is still shown.
                await _automationService.ResetTrialArtifactsAsync(storeId);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"Instagram Automation: resetting trial conversations after license activation failed: {ex.Message}.");
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.License.Saved.Valid"));
        }
        else if (status.HasSignedLicense)
            _notificationService.WarningNotification(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.License.Saved.NotApplicable"));
        else
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.License.Saved.Invalid"));

        return await Configure();
    }

    /// <summary>
    /// Replaces the plugin settings of the active scope with defaults while carrying over the
    /// license key and purchase address.
    /// </summary>
    [HttpPost]
    [ActionName("ResetConfiguration")]
    [ValidateAntiForgeryToken]
    [CheckPermission(InstagramPermissionConfigManager.CONFIGURATION)]
    public async Task<IActionResult> ResetConfiguration()
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        // Reset to factory defaults, but preserve the issued license
        var globalSettings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(0);

        // Every property not set here takes the default value of the settings class. The verify
        // token and Telegram webhook secret are regenerated, so each reset yields new values.
        var defaults = new InstagramAutomationSettings
        {
            GraphApiVersion = InstagramAutomationDefaults.GraphApiVersion,
            WebhookVerifyTokenEncrypted = _encryptionService.EncryptText(GenerateVerifyToken()),
            TelegramWebhookSecret = GenerateTelegramWebhookSecret(),
            LicenseKey = globalSettings.LicenseKey,
            LicensePurchaseUrl = globalSettings.LicensePurchaseUrl
        };
        // The whole object is saved for the active scope, so every stored property of that scope
        // is replaced, including the license fields copied from scope 0.
        await _settingService.SaveSettingAsync(defaults, storeId);
        await _settingService.ClearCacheAsync();
        // Cleared because the license fields were rewritten with the other settings.
        _licenseService.InvalidateCache();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.ResetConfiguration.Success"));
        return await Configure();
    }

    /// <summary>
    /// Returns 32 cryptographically random bytes as 64 lowercase hexadecimal characters; the caller
    /// encrypts the result before storing it.
    /// </summary>
    private static string GenerateVerifyToken()
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    }

    /// <summary>
    /// Uses the same 32-byte, 64-character hex form as the verify token but is stored as returned,
    /// without encryption.
    /// </summary>
    private static string GenerateTelegramWebhookSecret()
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    }

    /// <summary>
    /// Maps the license service's status into the view model. The settings argument is used only
    /// for the purchase address.
    /// </summary>
    private async Task<LicenseStatusModel> BuildLicenseStatusModelAsync(InstagramAutomationSettings settings)
    {
        var status = await _licenseService.GetStatusAsync();

        // Licensed domains are joined with ", ", or left null when the list is null or empty. The
        // expiry date is null for a perpetual license or when none is known, and otherwise is
        // written as yyyy-MM-dd. When no purchase address is stored, a fixed fallback address is
        // shown instead.
        return new LicenseStatusModel
        {
            IsValid = status.IsValid,
            IsTrial = status.IsTrial,
            IsInGracePeriod = status.IsInGracePeriod,
            IsExpired = status.IsExpired,
            IsDevelopmentHost = status.IsDevelopmentHost,
            HasSignedLicense = status.HasSignedLicense,
            Edition = status.Edition,
            Tier = status.Tier,
            Type = status.Type,
            LicensedDomains = status.LicensedDomains is not null && status.LicensedDomains.Count > 0
                ? string.Join(", ", status.LicensedDomains)
                : null,
            MaxDomains = status.MaxDomains,
            IsPerpetual = status.IsPerpetual,
            ExpiresAt = status.IsPerpetual ? null : status.ExpiresAtUtc?.ToString("yyyy-MM-dd"),
            LicensedTo = status.LicensedTo,
            CurrentHost = status.CurrentHost,
            PurchaseUrl = string.IsNullOrWhiteSpace(settings.LicensePurchaseUrl)
                ? "https://vendor.example"
                : settings.LicensePurchaseUrl
        };
    }
}

/*
 * Builds the setup dashboard for one store from several sources. It loads the store's settings
 * first, because the message-window cutoff depends on them. It then runs one count query per
 * repository, filtered by store and sometimes by status or time. Next it copies feature flags from
 * the settings, reads the setup progress and looks up the automation schedule task. The count
 * queries are awaited one after another, not in parallel.
 */
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Models.Dashboard;
using Nop.Plugin.Misc.InstagramAutomation.Services.Onboarding;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.ScheduleTasks;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Dashboard
{
    /// <summary>
    /// Aggregates queue, account and worker-task data for the setup dashboard.
    /// </summary>
    public class InstagramDashboardService : IInstagramDashboardService
    {
        #region Fields

        /// <summary>
        /// Converts task timestamps from UTC into the current user's time zone for display.
        /// </summary>
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IInstagramAccountService _accountService;
        private readonly IRepository<InstagramEvent> _eventRepository;
        private readonly IRepository<InstagramMessageWindow> _messageWindowRepository;
        private readonly IRepository<InstagramPendingReply> _pendingReplyRepository;
        private readonly IRepository<SocialConversation> _conversationRepository;
        private readonly IRepository<SocialEventLog> _eventLogRepository;
        private readonly IRepository<SocialOptOut> _optOutRepository;
        private readonly IInstagramSetupStatusService _setupStatusService;
        private readonly IScheduleTaskService _scheduleTaskService;
        private readonly ISettingService _settingService;

        #endregion

        #region Ctor

        public InstagramDashboardService(IDateTimeHelper dateTimeHelper,
            IInstagramAccountService accountService,
            IRepository<InstagramEvent> eventRepository,
            IRepository<InstagramMessageWindow> messageWindowRepository,
            IRepository<InstagramPendingReply> pendingReplyRepository,
            IRepository<SocialConversation> conversationRepository,
            IRepository<SocialEventLog> eventLogRepository,
            IRepository<SocialOptOut> optOutRepository,
            IInstagramSetupStatusService setupStatusService,
            IScheduleTaskService scheduleTaskService,
            ISettingService settingService)
        {
            _dateTimeHelper = dateTimeHelper;
            _accountService = accountService;
            _eventRepository = eventRepository;
            _messageWindowRepository = messageWindowRepository;
            _pendingReplyRepository = pendingReplyRepository;
            _conversationRepository = conversationRepository;
            _eventLogRepository = eventLogRepository;
            _optOutRepository = optOutRepository;
            _setupStatusService = setupStatusService;
            _scheduleTaskService = scheduleTaskService;
            _settingService = settingService;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public async Task<DashboardModel> PrepareDashboardModelAsync(int storeId)
        {
            // Settings are loaded per store, so the flags and ConversationWindowHours below can
            // differ between stores.
            var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
            // Computed once, so all three last-24-hour counts use the same cutoff; it is in UTC to
            // match the UTC timestamp columns.
            var since24h = DateTime.UtcNow.AddHours(-24);
            // The entities hold statuses and levels as integer ids, so the enums are converted to
            // ints once here and the queries compare plain ints.
            var sentStatusId = (int)PendingReplyStatus.Sent;
            var pendingStatusId = (int)PendingReplyStatus.Pending;
            var failedStatusId = (int)PendingReplyStatus.Failed;
            var activeConversationStatusId = (int)ConversationStatus.Active;
            var errorLevelId = (int)SocialEventLogLevel.Error;
            // Values below 1 are raised to 1. For example, a setting of 24 counts windows with an
            // interaction in the last 24 hours, and a setting of 0 or -5 counts only the last
            // hour.
            var windowThreshold = DateTime.UtcNow.AddHours(-Math.Max(1, settings.ConversationWindowHours));

            // PendingApprovalCount, FailedReplyCount, ActiveConversationCount and OptOutCount have
            // no time filter, so they count every matching row for the store, unlike the three
            // last-24-hour figures.
            var model = new DashboardModel
            {
                EventsLast24h = await _eventRepository.Table
                    .CountAsync(e => e.StoreId == storeId && e.ReceivedOnUtc >= since24h),
                DmsSentLast24h = await _pendingReplyRepository.Table
                    .CountAsync(r => r.StoreId == storeId && r.StatusId == sentStatusId && r.CreatedOnUtc >= since24h),
                ErrorsLast24h = await _eventLogRepository.Table
                    .CountAsync(l => l.StoreId == storeId && l.LevelId == errorLevelId && l.CreatedOnUtc >= since24h),
                PendingApprovalCount = await _pendingReplyRepository.Table
                    .CountAsync(r => r.StoreId == storeId && r.StatusId == pendingStatusId),
                FailedReplyCount = await _pendingReplyRepository.Table
                    .CountAsync(r => r.StoreId == storeId && r.StatusId == failedStatusId),
                ActiveConversationCount = await _conversationRepository.Table
                    .CountAsync(c => c.StoreId == storeId && c.StatusId == activeConversationStatusId),
                ActiveWindowCount = await _messageWindowRepository.Table
                    .CountAsync(w => w.StoreId == storeId && w.LastInteractionAtUtc >= windowThreshold),
                OptOutCount = await _optOutRepository.Table
                    .CountAsync(o => o.StoreId == storeId)
            };

            // The account count is the size of the list returned by the account service, not a
            // database count.
            var accounts = await _accountService.GetActiveAccountsAsync(storeId);
            model.ActiveAccountCount = accounts.Count;
            model.TaskMasterEnabled = settings.TaskMasterEnabled;
            model.StepProcessEventsEnabled = settings.StepProcessEventsEnabled;
            model.StepSendPendingEnabled = settings.StepSendPendingEnabled;
            model.StepRefreshTokenEnabled = settings.StepRefreshTokenEnabled;
            model.StepExpireConversationsEnabled = settings.StepExpireConversationsEnabled;
            model.StepNotifyDigestEnabled = settings.StepNotifyDigestEnabled;
            model.StepNotifyTelegramEnabled = settings.StepNotifyTelegramEnabled;
            model.NotifyByEmail = settings.NotifyByEmail;
            model.NotifyByTelegram = settings.NotifyByTelegram;

            // The model stores the inverse of IsComplete, so a complete setup gives
            // SetupIncomplete false.
            var status = await _setupStatusService.GetSetupStatusAsync(storeId);
            model.SetupIncomplete = !status.IsComplete;
            model.SetupCompletedStepCount = status.CompletedRequiredStepCount;
            model.SetupRequiredStepCount = status.RequiredStepCount;

            // The lookup takes only the task type and no store id, so the task fields are the same
            // whichever storeId is passed.
            var task = await _scheduleTaskService.GetTaskByTypeAsync(InstagramAutomationDefaults.AutomationTaskType);
            model.TaskExists = task != null;
            // When no task is found, TaskEnabled falls back to false instead of throwing.
            model.TaskEnabled = task?.Enabled ?? false;
            // A missing task yields a null time, which FormatTimeAsync turns into "-".
            model.TaskLastStart = await FormatTimeAsync(task?.LastStartUtc);
            model.TaskLastSuccess = await FormatTimeAsync(task?.LastSuccessUtc);

            return model;
        }

        /// <summary>
        /// Returns "-" for a null time; otherwise it converts the UTC value to the user's local
        /// time and formats it with the "g" pattern.
        /// </summary>
        private async Task<string> FormatTimeAsync(DateTime? utc)
        {
            if (!utc.HasValue)
                return "-";

            var local = await _dateTimeHelper.ConvertToUserTimeAsync(utc.Value, DateTimeKind.Utc);
            // "g" is the short date plus short time pattern of the current culture, so the output
            // varies by locale.
            return local.ToString("g");
        }

        #endregion
    }
}

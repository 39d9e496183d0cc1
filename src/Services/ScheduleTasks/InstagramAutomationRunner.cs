/*
 * Runs one scheduled automation tick across scope 0 and every store, under a lock so that an
 * overlapping tick is skipped instead of running twice. For each scope, its settings decide
 * whether the pipeline runs and which steps run, always in a fixed order: poll, process events,
 * send pending, refresh tokens, expire conversations, digest, Telegram alert, then log purge. Each
 * step wraps its call in its own try/catch that writes to both the platform log and the plugin
 * event log, so a failing step is logged rather than thrown, and later steps and scopes still run.
 */
using Nop.Core.Domain.Logging; using Nop.Services.Configuration; using Nop.Services.Logging; using Nop.Plugin.Misc.InstagramAutomation.Domain;
namespace Nop.Plugin.Misc.InstagramAutomation.Services.ScheduleTasks;
public class InstagramAutomationRunner : IInstagramAutomationRunner {
	/// <summary>
	/// These step names appear in the log messages and serve as the step value of event log
	/// entries.
	/// </summary>
	private const string LOG_PREFIX = "Instagram automation", STEP_POLL_MESSAGES = "poll_messages", STEP_PROCESS_EVENTS = "process_events", STEP_SEND_PENDING = "send_pending", STEP_REFRESH_TOKEN = "refresh_token", STEP_EXPIRE_CONVERSATIONS = "expire_conversations", STEP_NOTIFY_DIGEST = "notify_digest", STEP_NOTIFY_TELEGRAM = "notify_telegram", STEP_PURGE_LOGS = "purge_logs";
	private readonly IInstagramAccountService _accountService; private readonly IInstagramAutomationService _automationService; private readonly IInstagramConversationPoller _conversationPoller; private readonly IInstagramTokenService _tokenService; private readonly Nop.Core.Caching.ILocker _locker; private readonly ILogger _logger; private readonly INotificationDispatcher _notificationDispatcher; private readonly ISettingService _settingService; private readonly ISocialEventLogService _eventLogService; private readonly Nop.Services.Stores.IStoreService _storeService;
	public InstagramAutomationRunner(IInstagramAccountService accountService, IInstagramAutomationService automationService, IInstagramConversationPoller conversationPoller, IInstagramTokenService tokenService, Nop.Core.Caching.ILocker locker, ILogger logger, INotificationDispatcher notificationDispatcher, ISettingService settingService, ISocialEventLogService eventLogService, Nop.Services.Stores.IStoreService storeService) { _accountService = accountService; _automationService = automationService; _conversationPoller = conversationPoller; _tokenService = tokenService; _locker = locker; _logger = logger; _notificationDispatcher = notificationDispatcher; _settingService = settingService; _eventLogService = eventLogService; _storeService = storeService; }
	/// <summary>
	/// One new trace id is shared by the platform error log and the event log entry, so the two
	/// records can be matched.
	/// </summary>
	private async Task LogStepErrorAsync(int storeId, string step, Exception exception) { string traceId = _eventLogService.GenerateTraceId(); await _logger.ErrorAsync($"{LOG_PREFIX} [{step}] failed for scope {storeId} (trace {traceId}): {exception.Message}", exception); await _eventLogService.LogAsync(storeId, traceId, SocialEventLogLevel.Error, step, $"The {step} step failed: {exception.Message}."); }
	private async Task PollMessagesAsync(int storeId) { try { await _conversationPoller.PollAsync(storeId); } catch (Exception exception) { await LogStepErrorAsync(storeId, STEP_POLL_MESSAGES, exception); } }
	private async Task ProcessEventsAsync(int storeId) { try { await _automationService.ProcessEventsAsync(storeId); } catch (Exception exception) { await LogStepErrorAsync(storeId, STEP_PROCESS_EVENTS, exception); } }
	private async Task SendPendingAsync(int storeId) { try { await _automationService.SendPendingAsync(storeId); } catch (Exception exception) { await LogStepErrorAsync(storeId, STEP_SEND_PENDING, exception); } }
	/// <summary>
	/// A threshold of zero or less falls back to the default held by a fresh settings object. Only
	/// Instagram accounts are refreshed. Each account has its own try/catch, so a failed refresh is
	/// logged against that account while the other accounts still run. The outer catch covers the
	/// account lookup itself.
	/// </summary>
	private async Task RefreshTokensAsync(int storeId, InstagramAutomationSettings settings) { try { int thresholdDays = settings.TokenRefreshThresholdDays > 0 ? settings.TokenRefreshThresholdDays : new InstagramAutomationSettings().TokenRefreshThresholdDays; IList<SocialAccount> accounts = await _accountService.GetActiveAccountsAsync(storeId); foreach (SocialAccount account in accounts.Where(account => account.Platform == SocialPlatform.Instagram)) { try { bool refreshed = await _tokenService.RefreshIfExpiringAsync(account.Id, thresholdDays, settings.GraphApiVersion); if (refreshed) { await _eventLogService.LogAsync(storeId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Info, STEP_REFRESH_TOKEN, $"The long-lived token of account '{account.Username}' was refreshed.", socialAccountId: account.Id); } } catch (Exception exception) { await _logger.ErrorAsync($"{LOG_PREFIX} [{STEP_REFRESH_TOKEN}] failed for account '{account.Username}' (scope {storeId}): {exception.Message}", exception); await _eventLogService.LogAsync(storeId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Error, STEP_REFRESH_TOKEN, $"The token refresh of account '{account.Username}' failed: {exception.Message}.", socialAccountId: account.Id); } } } catch (Exception exception) { await LogStepErrorAsync(storeId, STEP_REFRESH_TOKEN, exception); } }
	private async Task ExpireConversationsAsync(int storeId) { try { await _automationService.ExpireConversationsAsync(storeId); } catch (Exception exception) { await LogStepErrorAsync(storeId, STEP_EXPIRE_CONVERSATIONS, exception); } }
	private async Task NotifyDigestAsync(int storeId) { try { await _notificationDispatcher.DispatchDigestAsync(storeId); } catch (Exception exception) { await LogStepErrorAsync(storeId, STEP_NOTIFY_DIGEST, exception); } }
	private async Task NotifyTelegramAsync(int storeId) { try { await _notificationDispatcher.DispatchCriticalTelegramAlertAsync(storeId); } catch (Exception exception) { await LogStepErrorAsync(storeId, STEP_NOTIFY_TELEGRAM, exception); } }
	private async Task PurgeOldLogsAsync(int storeId, int retentionDays) { try { await _eventLogService.PurgeOldEntriesAsync(storeId, retentionDays, storeEntriesOnly: true); } catch (Exception exception) { await LogStepErrorAsync(storeId, STEP_PURGE_LOGS, exception); } }
	/// <summary>
	/// Returns false only when the master switch is off, so the caller can report the scope as
	/// skipped. A scope whose steps failed still counts as run.
	/// </summary>
	private async Task<bool> RunScopePipelineAsync(int storeId) {
		InstagramAutomationSettings settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
		if (!settings.TaskMasterEnabled) { return false; }
		// Each step has its own switch, and these checks run in the order that the steps execute
		// within a scope.
		if (settings.MessagePollingEnabled) { await PollMessagesAsync(storeId); }
		if (settings.StepProcessEventsEnabled) { await ProcessEventsAsync(storeId); }
		if (settings.StepSendPendingEnabled) { await SendPendingAsync(storeId); }
		if (settings.StepRefreshTokenEnabled) { await RefreshTokensAsync(storeId, settings); }
		if (settings.StepExpireConversationsEnabled) { await ExpireConversationsAsync(storeId); }
		if (settings.StepNotifyDigestEnabled) { await NotifyDigestAsync(storeId); }
		if (settings.StepNotifyTelegramEnabled) { await NotifyTelegramAsync(storeId); }
		// Log purging has no switch of its own and runs whenever the master switch is on; each
		// scope purges only its own entries, by its own retention.
		await PurgeOldLogsAsync(storeId, settings.EventLogRetentionDays);
		return true;
	}
	private async Task RunPipelineAsync() {
		// Scope 0 is added first so that settings stored for no particular store also get a run.
		// Distinct removes a store id equal to 0 if one exists, so no scope runs twice.
		List<int> scopeIds = new() { 0 };
		IList<Nop.Core.Domain.Stores.Store> stores = await _storeService.GetAllStoresAsync();
		scopeIds.AddRange(stores.Select(store => store.Id)); scopeIds = scopeIds.Distinct().ToList();
		List<int> ran = new(), skipped = new();
		foreach (int storeId in scopeIds) { if (await RunScopePipelineAsync(storeId)) { ran.Add(storeId); } else { skipped.Add(storeId); } }
		// The summary is built only when Debug logging is on. For example, with scopes 0, 1 and 2
		// and store 2's master switch off, it logs run [0,1] and skipped [2].
		if (_logger.IsEnabled(LogLevel.Debug)) { await _logger.InsertLogAsync(LogLevel.Debug, $"{LOG_PREFIX} tick finished. Scopes run: [{string.Join(",", ran)}]; skipped (master switch off): [{string.Join(",", skipped)}]."); }
	}
	/// <summary>
	/// When the lock key is already held, PerformActionWithLockAsync returns false, and the tick is
	/// logged as skipped instead of waiting. The five-minute span is the lock expiry passed to the
	/// locker.
	/// </summary>
	public async Task RunAsync() { bool lockExecuted = await _locker.PerformActionWithLockAsync(InstagramAutomationDefaults.AutomationTaskLockKey, TimeSpan.FromMinutes(5), RunPipelineAsync); if (!lockExecuted) { await _logger.InformationAsync("Instagram automation tick skipped: a previous run is still in progress (lock held)."); } }
}

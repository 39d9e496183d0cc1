/*
 * Assembles reply counts into a digest and decides whether and where to send it.
 * DispatchDigestAsync builds the digest and compares a signature of its counts with the last one
 * stored in settings. It asks the schedule evaluator whether an occurrence is due, records the new
 * state, then tries email, Telegram and push in turn. DispatchCriticalTelegramAlertAsync is a
 * separate path that watches only failed replies and throttles repeats with its own signature and
 * reminder interval. Both paths keep their de-duplication state in the plugin's store-scoped
 * settings.
 */
using System.Globalization;
using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Services.Configuration;
using Nop.Services.Stores;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

/// <summary>
/// Prepares account-categorised operational digests and dispatches the enabled channels.
/// </summary>
public class NotificationDispatcher : INotificationDispatcher
{
    private readonly IEmailNotificationService _emailNotificationService;
    private readonly IDigestScheduleEvaluator _scheduleEvaluator;
    private readonly IInstagramAccountService _accountService;
    private readonly IInstagramPendingReplyService _pendingReplyService;
    private readonly IPushNotificationService _pushNotificationService;
    private readonly IRepository<InstagramPendingReply> _pendingReplyRepository;
    private readonly ISettingService _settingService;
    private readonly ISocialEventLogService _eventLogService;
    private readonly IStoreService _storeService;
    private readonly ITelegramNotificationService _telegramNotificationService;

    public NotificationDispatcher(
        IDigestScheduleEvaluator scheduleEvaluator,
        IEmailNotificationService emailNotificationService,
        IInstagramAccountService accountService,
        IInstagramPendingReplyService pendingReplyService,
        IPushNotificationService pushNotificationService,
        IRepository<InstagramPendingReply> pendingReplyRepository,
        ISettingService settingService,
        ISocialEventLogService eventLogService,
        IStoreService storeService,
        ITelegramNotificationService telegramNotificationService)
    {
        _scheduleEvaluator = scheduleEvaluator;
        _emailNotificationService = emailNotificationService;
        _accountService = accountService;
        _pendingReplyService = pendingReplyService;
        _pushNotificationService = pushNotificationService;
        _pendingReplyRepository = pendingReplyRepository;
        _settingService = settingService;
        _eventLogService = eventLogService;
        _storeService = storeService;
        _telegramNotificationService = telegramNotificationService;
    }

    /// <summary>
    /// Store totals count every pending or failed reply in the store, while rows are built only for
    /// active accounts, so the totals can exceed the sum of the rows. A missing store gives an
    /// empty name, and each account costs two count queries.
    /// </summary>
    public async Task<NotificationDigest> BuildDigestAsync(int storeId)
    {
        var store = await _storeService.GetStoreByIdAsync(storeId);
        var digest = new NotificationDigest
        {
            StoreId = storeId,
            StoreName = store?.Name ?? string.Empty,
            PendingApprovalCount = await _pendingReplyRepository.Table.CountAsync(reply => reply.StoreId == storeId && reply.StatusId == (int)PendingReplyStatus.Pending),
            FailedReplyCount = await _pendingReplyRepository.Table.CountAsync(reply => reply.StoreId == storeId && reply.StatusId == (int)PendingReplyStatus.Failed)
        };

        var accounts = await _accountService.GetActiveAccountsAsync(storeId);
        foreach (var account in accounts)
        {
            var digestAccount = new NotificationDigestAccount
            {
                SocialAccountId = account.Id,
                Label = string.IsNullOrWhiteSpace(account.Label) ? account.Username : account.Label,
                PendingApprovalCount = await _pendingReplyRepository.Table.CountAsync(reply => reply.StoreId == storeId && reply.SocialAccountId == account.Id && reply.StatusId == (int)PendingReplyStatus.Pending),
                FailedReplyCount = await _pendingReplyRepository.Table.CountAsync(reply => reply.StoreId == storeId && reply.SocialAccountId == account.Id && reply.StatusId == (int)PendingReplyStatus.Failed)
            };

            digest.Accounts.Add(digestAccount);
        }

        return digest;
    }

    public async Task DispatchDigestAsync(int storeId)
    {
        // Clears the settings cache first so the stored last-sent time and signature are read
        // fresh.
        await _settingService.ClearCacheAsync();
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
        var digest = await BuildDigestAsync(storeId);
        // With nothing pending or failed, nothing is sent and the stored signature is left as it
        // was.
        if (!digest.HasContent)
            return;

        var now = DateTime.UtcNow;
        var signature = BuildDigestSignature(digest);
        // A send happens when the schedule has a due occurrence not yet recorded, or when the
        // counts changed since the last digest; changed counts send even outside the schedule.
        var hasNewContent = !string.Equals(signature, settings.DigestLastSignature, StringComparison.Ordinal);
        var due = _scheduleEvaluator.ShouldSendNow(settings, now);
        var currentOccurrenceUtc = _scheduleEvaluator.GetCurrentOccurrenceUtc(settings, now);
        var lastSentUtc = ParseUtc(settings.DigestLastSentUtc);
        var isNewScheduledOccurrence = currentOccurrenceUtc.HasValue && (lastSentUtc == null || currentOccurrenceUtc.Value > lastSentUtc.Value);
        if ((!due || !isNewScheduledOccurrence) && !hasNewContent)
            return;

        // Recording the occurrence time in place of now lets the evaluator's lastSent >= lastDue
        // check treat this occurrence as done. In Interval mode this is the start of the current
        // cooldown window, and without an occurrence now is used.
        var deliveryUtc = currentOccurrenceUtc ?? now;
        settings.DigestLastSentUtc = deliveryUtc.ToString("O", CultureInfo.InvariantCulture);
        settings.DigestLastSignature = signature;
        // State is saved before any channel is tried, so the occurrence and signature count as
        // handled even if every channel returns false. Each save skips the cache clear, which runs
        // once afterwards.
        await _settingService.SaveSettingAsync(settings, _ => _.DigestLastSentUtc, storeId, clearCache: false);
        await _settingService.SaveSettingAsync(settings, _ => _.DigestLastSignature, storeId, clearCache: false);
        await _settingService.ClearCacheAsync();

        // The |= lets every enabled channel run even after one succeeds; sent is true if any
        // channel returned true.
        var sent = false;
        if (settings.NotifyByEmail)
            sent |= await _emailNotificationService.SendDigestAsync(digest);

        // A Telegram digest is a critical operational alert, not a duplicate of email.
        // Pending-approval volume remains email/push only; failed replies escalate promptly.
        if (settings.NotifyByTelegram && digest.HasCritical)
            sent |= await _telegramNotificationService.SendCriticalAlertAsync(digest);

        if (settings.NotifyByPush)
            sent |= await _pushNotificationService.SendDigestAsync(digest);

        if (sent)
        {
            // Pending replies are marked as notified only when at least one channel delivered.
            await _pendingReplyService.MarkPendingNotifiedAsync(storeId, now);
            await _eventLogService.LogAsync(storeId, _eventLogService.GenerateTraceId(), SocialEventLogLevel.Info, "notify_digest", "The automation digest was dispatched.");
        }
    }

    private static DateTime? ParseUtc(string value)
    {
        if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(
            value,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
            out var parsed))
        {
            return DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
        }

        return null;
    }

    /// <summary>
    /// Captures all counts, with accounts sorted by id so list order does not matter. Totals 3 and
    /// 1 with accounts 7 (2,1) and 4 (1,0) give "3/1#4:1:0|7:2:1".
    /// </summary>
    private static string BuildDigestSignature(NotificationDigest digest)
    {
        var accounts = string.Join("|", digest.Accounts.OrderBy(account => account.SocialAccountId).Select(account => $"{account.SocialAccountId}:{account.PendingApprovalCount}:{account.FailedReplyCount}"));
        return $"{digest.PendingApprovalCount}/{digest.FailedReplyCount}#{accounts}";
    }

    public async Task DispatchCriticalTelegramAlertAsync(int storeId)
    {
        // Runs apart from the digest schedule; with Telegram off it does nothing and leaves its
        // state untouched.
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
        if (!settings.NotifyByTelegram)
            return;

        var digest = await BuildDigestAsync(storeId);
        if (!digest.HasCritical)
        {
            // A resolved status must also resolve the Telegram de-duplication state,
            // otherwise a future ordinary failure could be suppressed as an "existing" one.
            if (settings.CriticalAlertLastSignature != null || settings.CriticalAlertLastSentUtc != null)
            {
                settings.CriticalAlertLastSignature = null;
                settings.CriticalAlertLastSentUtc = null;
                await _settingService.SaveSettingAsync(settings, _ => _.CriticalAlertLastSignature, storeId, clearCache: false);
                await _settingService.SaveSettingAsync(settings, _ => _.CriticalAlertLastSentUtc, storeId, clearCache: false);
                await _settingService.ClearCacheAsync();
            }
            return;
        }

        // Intentionally only the critical signal, not the email pending-approval count.
        // A pending approval is useful context, but it must not retrigger a failed-status alert.
        var signature = $"{digest.FailedReplyCount}";
        // An unchanged failed count is suppressed until the reminder interval passes, and a
        // changed count always sends. With reminder 60 and the last alert at 10:00, an unchanged
        // count is skipped at 10:30 and sent again at 11:00.
        var lastSentUtc = ParseUtc(settings.CriticalAlertLastSentUtc);
        if (string.Equals(signature, settings.CriticalAlertLastSignature, StringComparison.Ordinal)
            && lastSentUtc != null
            && DateTime.UtcNow < lastSentUtc.Value.AddMinutes(Math.Max(0, settings.CriticalAlertReminderMinutes)))
            return;

        // The send result is not checked; the state is recorded once the call returns.
        await _telegramNotificationService.SendCriticalAlertAsync(digest);
        settings.CriticalAlertLastSignature = signature;
        settings.CriticalAlertLastSentUtc = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture);
        await _settingService.SaveSettingAsync(settings, _ => _.CriticalAlertLastSignature, storeId, clearCache: false);
        await _settingService.SaveSettingAsync(settings, _ => _.CriticalAlertLastSentUtc, storeId, clearCache: false);
        await _settingService.ClearCacheAsync();
    }
}

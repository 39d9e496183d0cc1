/*
 * Decides when the merchant's operational digest is due, working from schedule settings stored as
 * strings and integers. Interval mode works entirely in UTC from the last-sent timestamp and a
 * cooldown. The Daily, EveryNDays and Weekly modes convert the current UTC time to the store's
 * default time zone, find the previous or next occurrence as a local wall-clock time, and convert
 * that back to UTC. Malformed settings fall back to defaults instead of throwing, and a mode value
 * that no branch matches yields no occurrence.
 */
using System.Globalization;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Services.Helpers;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

/// <summary>
/// Evaluates the configured merchant-local digest schedule.
/// </summary>
public class DigestScheduleEvaluator : IDigestScheduleEvaluator
{
    /// <summary>
    /// Supplies the store's default time zone used by every local/UTC conversion here.
    /// </summary>
    private readonly IDateTimeHelper _dateTimeHelper;

    public DigestScheduleEvaluator(IDateTimeHelper dateTimeHelper)
    {
        _dateTimeHelper = dateTimeHelper;
    }

    /// <summary>
    /// Reads a persisted timestamp, such as the round-trip "O" strings the dispatcher writes. A
    /// string without an offset is taken as UTC, and empty or unparsable input gives null, so
    /// callers treat it as never sent.
    /// </summary>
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
    /// Accepts only hours:minutes text such as "18:30". Empty, malformed or out-of-range input
    /// falls back to 09:00 and does not disable the schedule.
    /// </summary>
    private static TimeSpan ParseTimeOfDay(string value)
    {
        return !string.IsNullOrWhiteSpace(value) && TimeSpan.TryParseExact(value.Trim(), @"hh\:mm", CultureInfo.InvariantCulture, out var parsed) && parsed >= TimeSpan.Zero && parsed < TimeSpan.FromDays(1)
            ? parsed
            : new TimeSpan(9, 0, 0);
    }

    /// <summary>
    /// Parses a comma-separated list of numeric days, where 0 is Sunday and 6 is Saturday as in
    /// DayOfWeek. Blanks, names and numbers outside 0–6 are dropped and duplicates collapse in the
    /// set, so "1, 3,,9,3" yields Monday and Wednesday.
    /// </summary>
    private static HashSet<DayOfWeek> ParseDaysOfWeek(string csv)
    {
        var result = new HashSet<DayOfWeek>();
        if (string.IsNullOrWhiteSpace(csv))
            return result;

        foreach (var item in csv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (int.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out var numeric) && numeric >= 0 && numeric <= 6)
                result.Add((DayOfWeek)numeric);
        }

        return result;
    }

    /// <summary>
    /// Converts a store-local wall-clock time to UTC using the store's default time zone, with the
    /// kind forced to Unspecified before the call.
    /// </summary>
    private DateTime ToUtc(DateTime localUnspecified)
    {
        return _dateTimeHelper.ConvertToUtcTime(DateTime.SpecifyKind(localUnspecified, DateTimeKind.Unspecified), _dateTimeHelper.DefaultStoreTimeZone);
    }

    /// <summary>
    /// Returns store-local wall-clock time with Unspecified kind, so the due-time helpers do date
    /// arithmetic on plain local dates and their results can go back through ToUtc.
    /// </summary>
    private DateTime ToLocal(DateTime utc)
    {
        var storeZone = _dateTimeHelper.DefaultStoreTimeZone;
        return DateTime.SpecifyKind(_dateTimeHelper.ConvertToUserTime(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZoneInfo.Utc, storeZone), DateTimeKind.Unspecified);
    }

    /// <summary>
    /// Finds the latest occurrence at or before nowLocal, or null when none exists yet. For Daily
    /// at 09:00, a call at 08:00 gives yesterday 09:00 and a call at 10:00 gives today 09:00.
    /// </summary>
    private static DateTime? GetLastDueLocal(InstagramAutomationSettings settings, DateTime nowLocal)
    {
        var timeOfDay = ParseTimeOfDay(settings.DigestTimeOfDay);
        var mode = (DigestScheduleMode)settings.DigestScheduleModeId;

        if (mode == DigestScheduleMode.Daily)
        {
            var due = nowLocal.Date + timeOfDay;
            return nowLocal >= due ? due : due.AddDays(-1);
        }

        if (mode == DigestScheduleMode.EveryNDays)
        {
            // Zero or negative intervals are clamped to one day. A missing or unparsable anchor
            // defaults to today, so before today's time of day nothing is due yet.
            var every = Math.Max(1, settings.DigestEveryNDays);
            var anchor = nowLocal.Date;
            if (!string.IsNullOrWhiteSpace(settings.DigestScheduleAnchorDate) && DateTime.TryParseExact(settings.DigestScheduleAnchorDate.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedAnchor))
                anchor = parsedAnchor.Date;

            // Occurrences fall on anchor + k*every. With every 3, time 09:00 and now at anchor+7
            // days 10:00, cycles is 2 and the result is anchor+6 at 09:00; at anchor+6 08:00 it
            // steps back to anchor+3 at 09:00.
            var deltaDays = (nowLocal.Date - anchor).Days;
            if (deltaDays < 0)
                return null;

            var cycles = deltaDays / every;
            var cycleStart = anchor.AddDays(cycles * every);
            var current = cycleStart + timeOfDay;
            if (current <= nowLocal)
                return current;

            var previousCycle = cycleStart.AddDays(-every) + timeOfDay;
            // A previous cycle before the anchor does not count; this happens only when cycles is
            // 0.
            return previousCycle >= anchor ? previousCycle : null;
        }

        if (mode == DigestScheduleMode.Weekly)
        {
            var selectedDays = ParseDaysOfWeek(settings.DigestDaysOfWeek);
            // With no valid selected days the weekly schedule never fires.
            if (selectedDays.Count == 0)
                return null;

            // Today is skipped when its time is still ahead, because offset 0 is checked against
            // nowLocal; offset 7 then finds a single selected day equal to today, a week back.
            for (var offset = 0; offset <= 7; offset++)
            {
                var date = nowLocal.Date.AddDays(-offset);
                if (!selectedDays.Contains(date.DayOfWeek))
                    continue;

                var candidate = date + timeOfDay;
                if (candidate <= nowLocal)
                    return candidate;
            }
        }

        return null;
    }

    /// <summary>
    /// Mirrors GetLastDueLocal but returns the first occurrence strictly after nowLocal, so an
    /// occurrence exactly at now counts as last, not next.
    /// </summary>
    private static DateTime? GetNextDueLocal(InstagramAutomationSettings settings, DateTime nowLocal)
    {
        var timeOfDay = ParseTimeOfDay(settings.DigestTimeOfDay);
        var mode = (DigestScheduleMode)settings.DigestScheduleModeId;
        if (mode == DigestScheduleMode.Daily)
        {
            var due = nowLocal.Date + timeOfDay;
            return nowLocal < due ? due : due.AddDays(1);
        }

        if (mode == DigestScheduleMode.EveryNDays)
        {
            var every = Math.Max(1, settings.DigestEveryNDays);
            var anchor = nowLocal.Date;
            if (!string.IsNullOrWhiteSpace(settings.DigestScheduleAnchorDate) && DateTime.TryParseExact(settings.DigestScheduleAnchorDate.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedAnchor))
                anchor = parsedAnchor.Date;

            var deltaDays = (nowLocal.Date - anchor).Days;
            if (deltaDays < 0)
            {
                // Before the anchor date, the first occurrence is the anchor day at the configured
                // time.
                var first = anchor + timeOfDay;
                return first > nowLocal ? first : first.AddDays(every);
            }

            var cycles = deltaDays / every;
            var cycleStart = anchor.AddDays(cycles * every);
            var current = cycleStart + timeOfDay;
            // If this cycle's time is at or before now, the next one is a full interval later;
            // with every 3, cycle start anchor+6 moves on to anchor+9.
            return current > nowLocal ? current : cycleStart.AddDays(every) + timeOfDay;
        }

        if (mode == DigestScheduleMode.Weekly)
        {
            var selectedDays = ParseDaysOfWeek(settings.DigestDaysOfWeek);
            if (selectedDays.Count == 0)
                return null;

            // Offsets 0 to 7 cover a full week ahead; offset 7 reaches the same weekday next week
            // when today is the only selected day and its time has passed.
            for (var offset = 0; offset <= 7; offset++)
            {
                var date = nowLocal.Date.AddDays(offset);
                if (!selectedDays.Contains(date.DayOfWeek))
                    continue;

                var candidate = date + timeOfDay;
                if (candidate > nowLocal)
                    return candidate;
            }
        }

        return null;
    }

    /// <summary>
    /// Interval mode sends on the first run and then once the cooldown has elapsed since the last
    /// send. The other modes send only if the latest occurrence is unsent and now is within the
    /// catch-up grace after it. With due 09:00 and grace 30, 09:20 sends, but 09:45 does not, and
    /// that occurrence is skipped.
    /// </summary>
    public bool ShouldSendNow(InstagramAutomationSettings settings, DateTime nowUtc)
    {
        nowUtc = DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc);
        var lastSentUtc = ParseUtc(settings.DigestLastSentUtc);

        if (settings.DigestScheduleModeId == (int)DigestScheduleMode.Interval)
        {
            if (lastSentUtc == null)
                return true;

            var cooldown = Math.Max(0, settings.DigestCooldownMinutes);
            return nowUtc >= lastSentUtc.Value.AddMinutes(cooldown);
        }

        var nowLocal = ToLocal(nowUtc);
        var lastDueLocal = GetLastDueLocal(settings, nowLocal);
        if (lastDueLocal == null)
            return false;

        var lastDueUtc = ToUtc(lastDueLocal.Value);
        // The dispatcher stores the occurrence time itself as last-sent, so equality means this
        // occurrence was already delivered.
        if (lastSentUtc != null && lastSentUtc.Value >= lastDueUtc)
            return false;

        var grace = Math.Max(0, settings.DigestCatchUpGraceMinutes);
        return nowUtc <= lastDueUtc.AddMinutes(grace);
    }

    /// <summary>
    /// Names the occurrence a send belongs to. In Interval mode it snaps to the start of the
    /// current cooldown window: last sent 12:00, cooldown 60 and now 14:30 give 150 minutes, 2
    /// buckets, 14:00. No previous send gives null, cooldown 0 gives now, and a clock before the
    /// last send returns the last send.
    /// </summary>
    public DateTime? GetCurrentOccurrenceUtc(InstagramAutomationSettings settings, DateTime nowUtc)
    {
        nowUtc = DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc);
        if (settings.DigestScheduleModeId == (int)DigestScheduleMode.Interval)
        {
            var lastSentUtc = ParseUtc(settings.DigestLastSentUtc);
            if (lastSentUtc == null)
                return null;

            var cooldown = Math.Max(0, settings.DigestCooldownMinutes);
            if (cooldown == 0)
                return nowUtc;

            var elapsed = nowUtc - lastSentUtc.Value;
            if (elapsed < TimeSpan.Zero)
                return lastSentUtc;

            var buckets = (long)Math.Floor(elapsed.TotalMinutes / cooldown);
            return lastSentUtc.Value.AddMinutes(buckets * cooldown);
        }

        var nowLocal = ToLocal(nowUtc);
        var lastDueLocal = GetLastDueLocal(settings, nowLocal);
        return lastDueLocal == null ? null : ToUtc(lastDueLocal.Value);
    }

    /// <summary>
    /// Interval mode has no fixed upcoming time, so it returns null; the other modes return the
    /// next local occurrence converted to UTC.
    /// </summary>
    public DateTime? GetNextOccurrenceUtc(InstagramAutomationSettings settings, DateTime nowUtc)
    {
        nowUtc = DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc);
        if (settings.DigestScheduleModeId == (int)DigestScheduleMode.Interval)
            return null;

        var nowLocal = ToLocal(nowUtc);
        var nextDueLocal = GetNextDueLocal(settings, nowLocal);
        return nextDueLocal == null ? null : ToUtc(nextDueLocal.Value);
    }
}

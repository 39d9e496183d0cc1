/*
 * Checks DigestScheduleEvaluator against fixed UTC instants: whether a digest is due now, and
 * which scheduled slot is current and which comes next, for the Interval, Daily, EveryNDays and
 * Weekly modes. Every case builds its settings through one helper that fixes the cycle at 3 days
 * and the catch-up grace at 120 minutes. Only the mode, last send, time of day, anchor, weekly
 * days and cooldown vary.
 */
using System.Globalization;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;
using Xunit;
using static Nop.Plugin.Misc.InstagramAutomation.Domain.DigestScheduleMode;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests;

// Calendar used below: 2024-01-01 is a Monday, so 2024-01-10 is a Wednesday and 2024-01-14 a Sunday.
public class DigestScheduleEvaluatorTests
{
    private readonly DigestScheduleEvaluator _evaluator = new(new UtcDateTimeHelper());

    /// <summary>
    /// Strings without a zone are read as UTC, and a null string stays null, so a case can expect
    /// no occurrence.
    /// </summary>
    private static DateTime? Utc(string value) => value == null ? null
        : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

    private static InstagramAutomationSettings Settings(DigestScheduleMode mode, string lastSent = null, string time = "09:00",
        string anchor = "2024-01-01", string days = "1,3", int cooldown = 60) => new()
    {
        DigestScheduleModeId = (int)mode,
        DigestLastSentUtc = lastSent,
        DigestTimeOfDay = time,
        DigestEveryNDays = 3,
        DigestScheduleAnchorDate = anchor,
        DigestDaysOfWeek = days,
        DigestCooldownMinutes = cooldown,
        DigestCatchUpGraceMinutes = 120,
    };

    [Theory]
    [InlineData(Interval, null, "2024-01-10T10:00", true)]
    [InlineData(Interval, "2024-01-10T09:30", "2024-01-10T10:29", false)] // cooldown 60 not over
    [InlineData(Interval, "2024-01-10 09:30", "2024-01-10T10:30", true)]
    [InlineData(Daily, null, "2024-01-10T08:59", false)]                 // yesterday's slot is past the grace
    [InlineData(Daily, null, "2024-01-10T11:00", true)]                  // grace of 120 minutes, inclusive
    [InlineData(Daily, null, "2024-01-10T11:01", false)]
    [InlineData(Daily, "2024-01-10T09:00:00Z", "2024-01-10T09:30", false)] // this occurrence already sent
    [InlineData(Daily, "2024-01-09T09:00:00Z", "2024-01-10T09:30", true)]
    [InlineData(EveryNDays, null, "2023-12-31T09:30", false)]            // anchor not reached: no occurrence yet
    public void ShouldSendNow_SendsOncePerOccurrenceWithinGrace(DigestScheduleMode mode, string lastSent, string now, bool expected)
    {
        // Interval mode is due once the cooldown since the last send is over (09:30 plus 60
        // minutes is 10:30). The other modes are due only within the grace after their latest
        // slot, and only if the last send is before that slot.
        Assert.Equal(expected, _evaluator.ShouldSendNow(Settings(mode, lastSent), Utc(now).Value));
    }

    [Theory]
    // mode, time, anchor, days, now, current occurrence, next occurrence
    [InlineData(Daily, "09:00", null, null, "2024-01-10T08:00", "2024-01-09T09:00", "2024-01-10T09:00")]
    [InlineData(Daily, "09:00", null, null, "2024-01-10T09:00", "2024-01-10T09:00", "2024-01-11T09:00")]
    [InlineData(Daily, "18:30", null, null, "2024-01-10T12:00", "2024-01-09T18:30", "2024-01-10T18:30")]
    [InlineData(Daily, "noon", null, null, "2024-01-10T12:00", "2024-01-10T09:00", "2024-01-11T09:00")] // falls back to 09:00
    [InlineData(EveryNDays, "09:00", "2024-01-01", null, "2024-01-08T10:00", "2024-01-07T09:00", "2024-01-10T09:00")]
    [InlineData(EveryNDays, "09:00", "2024-01-01", null, "2024-01-07T08:00", "2024-01-04T09:00", "2024-01-07T09:00")]
    [InlineData(EveryNDays, "09:00", "2024-02-01", null, "2024-01-10T12:00", null, "2024-02-01T09:00")]
    [InlineData(EveryNDays, "09:00", "2024-01-10", null, "2024-01-10T08:00", null, "2024-01-10T09:00")] // first cycle not due: none before the anchor
    [InlineData(Weekly, "09:00", null, "1,3", "2024-01-14T12:00", "2024-01-10T09:00", "2024-01-15T09:00")]
    [InlineData(Weekly, "09:00", null, " 3 ,x,9", "2024-01-10T10:00", "2024-01-10T09:00", "2024-01-17T09:00")]
    [InlineData(Weekly, "09:00", null, "3", "2024-01-10T08:00", "2024-01-03T09:00", "2024-01-10T09:00")] // only today, not yet due
    [InlineData(Weekly, "09:00", null, "", "2024-01-10T10:00", null, null)]
    public void Occurrences_FollowTheCalendar(DigestScheduleMode mode, string time, string anchor, string days, string now, string current, string next)
    {
        var settings = Settings(mode, time: time, anchor: anchor, days: days);

        Assert.Equal(Utc(current), _evaluator.GetCurrentOccurrenceUtc(settings, Utc(now).Value));
        Assert.Equal(Utc(next), _evaluator.GetNextOccurrenceUtc(settings, Utc(now).Value));
    }

    [Theory]
    [InlineData(null, 30, null)]
    [InlineData("2024-01-10T10:00", 30, "2024-01-10T11:00")] // 70 minutes elapsed: two whole 30-minute buckets
    [InlineData("2024-01-10T10:00", 0, "2024-01-10T11:10")]
    [InlineData("2024-01-10T12:00", 30, "2024-01-10T12:00")] // last send in the future is returned unchanged
    public void Interval_CurrentOccurrenceIsStartOfCooldownWindow_AndThereIsNoNext(string lastSent, int cooldown, string expected)
    {
        var settings = Settings(Interval, lastSent, cooldown: cooldown);
        // The current occurrence is the last send moved forward by whole cooldown buckets; with no
        // cooldown it is now itself.
        var now = Utc("2024-01-10T11:10").Value;

        Assert.Equal(Utc(expected), _evaluator.GetCurrentOccurrenceUtc(settings, now));
        Assert.Null(_evaluator.GetNextOccurrenceUtc(settings, now));
    }
}

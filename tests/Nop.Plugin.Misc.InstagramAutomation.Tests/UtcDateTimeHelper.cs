/*
 * Implements IDateTimeHelper with UTC as both the store and current time zone, so tests get
 * predictable date handling.
 */
using Nop.Services.Helpers;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests;

/// <summary>
/// Test-only date/time helper whose store time zone is UTC.
/// </summary>
internal sealed class UtcDateTimeHelper : IDateTimeHelper
{
    public TimeZoneInfo DefaultStoreTimeZone => TimeZoneInfo.Utc;

    public Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Utc);

    /// <summary>
    /// Returns the same ticks and only relabels the Kind; no offset is applied.
    /// </summary>
    public Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind) =>
        Task.FromResult(DateTime.SpecifyKind(dt, sourceDateTimeKind));

    /// <summary>
    /// Resets Kind to Unspecified first, because ConvertTimeToUtc throws when a Utc or Local kind
    /// disagrees with sourceTimeZone.
    /// </summary>
    public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone) =>
        TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);

    public DateTime ConvertToUserTime(DateTime dt, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone) =>
        TimeZoneInfo.ConvertTime(dt, sourceTimeZone, destinationTimeZone);
}

// Stand-in for nopCommerce's Nop.Services: the date/time conversion helper interface.
namespace Nop.Services.Helpers;

public interface IDateTimeHelper
{
    /// <summary>
    /// Gets the store's default time zone.
    /// </summary>
    TimeZoneInfo DefaultStoreTimeZone { get; }

    /// <summary>
    /// Gets the current user's time zone.
    /// </summary>
    Task<TimeZoneInfo> GetCurrentTimeZoneAsync();

    DateTime ConvertToUserTime(DateTime dt, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone);

    /// <summary>
    /// Converts a date of the given kind to the current user's time zone.
    /// </summary>
    Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);

    DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
}

// Stand-in for nopCommerce's Nop.Services: the date/time helper and the settings naming the store's time zone.
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Helpers;

public class DateTimeSettings : ISettings
{
    /// <summary>
    /// Gets or sets the id of the store's time zone; empty for UTC.
    /// </summary>
    public string DefaultStoreTimeZoneId { get; set; }
}

/// <summary>
/// Users have no time zone of their own: the current time zone is the store's, UTC unless the
/// <see cref="DateTimeSettings"/> name another.
/// </summary>
public class DateTimeHelper : IDateTimeHelper
{
    private static readonly string _timeZoneSettingName =
        $"{nameof(DateTimeSettings)}.{nameof(DateTimeSettings.DefaultStoreTimeZoneId)}".ToLowerInvariant();

    private readonly IRepository<Setting> _settingRepository;

    public DateTimeHelper(IRepository<Setting> settingRepository)
    {
        _settingRepository = settingRepository;
    }

    public TimeZoneInfo DefaultStoreTimeZone
    {
        get
        {
            var id = _settingRepository.Table.Where(setting => setting.Name == _timeZoneSettingName && setting.StoreId == 0)
                .Select(setting => setting.Value).FirstOrDefault();

            return !string.IsNullOrWhiteSpace(id) && TimeZoneInfo.TryFindSystemTimeZoneById(id, out var timeZone)
                ? timeZone
                : TimeZoneInfo.Utc;
        }
    }

    public Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(DefaultStoreTimeZone);

    public DateTime ConvertToUserTime(DateTime dt, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
    {
        return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone, destinationTimeZone);
    }

    /// <summary>
    /// Converts a date to the current time zone; an unspecified kind counts as UTC.
    /// </summary>
    public async Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind)
    {
        var source = sourceDateTimeKind == DateTimeKind.Local ? TimeZoneInfo.Local : TimeZoneInfo.Utc;

        return ConvertToUserTime(dt, source, await GetCurrentTimeZoneAsync());
    }

    public DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone)
    {
        return DateTime.SpecifyKind(ConvertToUserTime(dt, sourceTimeZone, TimeZoneInfo.Utc), DateTimeKind.Utc);
    }
}

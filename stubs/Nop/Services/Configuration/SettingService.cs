// Stand-in for nopCommerce's Nop.Services: the setting service, on the Setting table.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Nop.Core.Configuration;
using Nop.Core.Domain.Configuration;
using Nop.Data;

namespace Nop.Services.Configuration;

/// <summary>
/// Stores each property of a settings class as the row "{class}.{property}" (lowercase) with its
/// value as invariant text. Nothing is cached, so every load sees the database.
/// </summary>
public class SettingService : ISettingService
{
    private readonly IRepository<Setting> _settingRepository;

    public SettingService(IRepository<Setting> settingRepository)
    {
        _settingRepository = settingRepository;
    }

    public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
    {
        var prefix = $"{typeof(T).Name}.".ToLowerInvariant();
        var rows = await _settingRepository.Table
            .Where(setting => setting.Name.StartsWith(prefix) && (setting.StoreId == storeId || setting.StoreId == 0))
            .ToListAsync();

        var settings = new T();
        foreach (var property in GetProperties(typeof(T)))
        {
            var key = GetKey(typeof(T), property);
            var row = rows.FirstOrDefault(setting => IsRow(setting, key, storeId)) ?? rows.FirstOrDefault(setting => IsRow(setting, key, 0));
            if (row != null && TryConvert(row.Value, property.PropertyType, out var value))
                property.SetValue(settings, value);
        }

        return settings;
    }

    public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
    {
        foreach (var property in GetProperties(typeof(T)))
            await SetSettingAsync(GetKey(typeof(T), property), property, property.GetValue(settings), storeId);
    }

    /// <summary>
    /// The clearCache argument is ignored here, as this stub keeps no cache; nopCommerce's
    /// SettingService clears its cached settings after the save when this is true.
    /// </summary>
    public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0,
        bool clearCache = true) where T : ISettings, new()
    {
        var property = GetProperty(keySelector);

        return SetSettingAsync(GetKey(typeof(T), property), property, keySelector.Compile()(settings), storeId);
    }

    public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
        bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
    {
        if (overrideForStore || storeId == 0)
        {
            await SaveSettingAsync(settings, keySelector, storeId, clearCache);
            return;
        }

        var key = GetKey(typeof(T), GetProperty(keySelector));
        await _settingRepository.DeleteAsync(setting => setting.Name == key && setting.StoreId == storeId);
    }

    public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
        where T : ISettings, new()
    {
        var key = GetKey(typeof(T), GetProperty(keySelector));

        return _settingRepository.Table.AnyAsync(setting => setting.Name == key && setting.StoreId == storeId);
    }

    public async Task<IList<Setting>> GetAllSettingsAsync()
    {
        return await _settingRepository.Table.OrderBy(setting => setting.Name).ThenBy(setting => setting.StoreId).ToListAsync();
    }

    public Task DeleteSettingsAsync(IList<Setting> settings)
    {
        return _settingRepository.DeleteAsync(settings);
    }

    public Task ClearCacheAsync()
    {
        // Does nothing, unlike nopCommerce, whose setting service drops its cached settings here;
        // this stub has no cache, so the next load sees saved values without this call.
        return Task.CompletedTask;
    }

    private async Task SetSettingAsync(string key, PropertyInfo property, object value, int storeId)
    {
        var text = value == null ? null : TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value);
        var row = await _settingRepository.Table.FirstOrDefaultAsync(setting => setting.Name == key && setting.StoreId == storeId);

        if (row == null)
            await _settingRepository.InsertAsync(new Setting { Name = key, Value = text, StoreId = storeId });
        else if (row.Value != text)
        {
            row.Value = text;
            await _settingRepository.UpdateAsync(row);
        }
    }

    private static bool IsRow(Setting setting, string key, int storeId) =>
        setting.StoreId == storeId && string.Equals(setting.Name, key, StringComparison.OrdinalIgnoreCase);

    private static string GetKey(Type settingsType, PropertyInfo property) => $"{settingsType.Name}.{property.Name}".ToLowerInvariant();

    /// <summary>
    /// Gets the public read/write properties whose values convert to and from text.
    /// </summary>
    private static IEnumerable<PropertyInfo> GetProperties(Type settingsType)
    {
        return settingsType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
            .Where(property =>
            {
                var converter = TypeDescriptor.GetConverter(property.PropertyType);
                return converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string));
            });
    }

    private static PropertyInfo GetProperty<T, TPropType>(Expression<Func<T, TPropType>> keySelector)
    {
        ArgumentNullException.ThrowIfNull(keySelector);

        var body = keySelector.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : keySelector.Body;

        return (body as MemberExpression)?.Member as PropertyInfo
            ?? throw new ArgumentException($"Expression '{keySelector}' does not select a property.", nameof(keySelector));
    }

    /// <summary>
    /// Converts a stored value; false when it does not fit the property, which then keeps its default.
    /// </summary>
    private static bool TryConvert(string text, Type type, out object value)
    {
        value = null;
        if (text == null)
            return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;

        try
        {
            value = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            return true;
        }
        catch (Exception exception) when (exception is FormatException or NotSupportedException or ArgumentException)
        {
            return false;
        }
    }
}

// Stand-in for nopCommerce's Nop.Core: the cache key (key template, prefixes and lifetime).
using System.Collections;
using System.Globalization;

namespace Nop.Core.Caching;

/// <summary>
/// A cache key. The key and prefixes may contain {0}, {1}... placeholders that are filled by
/// <see cref="Create"/>.
/// </summary>
public class CacheKey
{
    /// <summary>
    /// Cache lifetime used when none is set, in minutes.
    /// </summary>
    public const int DefaultCacheTime = 60;

    public CacheKey(string key, params string[] prefixes)
    {
        Key = key;
        Prefixes = (prefixes ?? []).Where(prefix => !string.IsNullOrEmpty(prefix)).ToList();
    }

    /// <summary>
    /// Gets the key (a template until formatted).
    /// </summary>
    public string Key { get; protected set; }

    /// <summary>
    /// Gets the prefixes this key can be removed by.
    /// </summary>
    public List<string> Prefixes { get; protected set; }

    /// <summary>
    /// Gets or sets the cache lifetime in minutes; 0 or less means the value is not cached.
    /// </summary>
    public int CacheTime { get; set; } = DefaultCacheTime;

    /// <summary>
    /// Returns a copy of this key whose key and prefixes are formatted with the given parameters.
    /// </summary>
    public virtual CacheKey Create(params object[] keyParameters)
    {
        return new CacheKey(Format(Key, keyParameters), Prefixes.Select(prefix => Format(prefix, keyParameters)).ToArray())
        {
            CacheTime = CacheTime
        };
    }

    /// <summary>
    /// Fills the placeholders of a key template with the given parameters.
    /// </summary>
    public static string Format(string template, params object[] parameters)
    {
        if (string.IsNullOrEmpty(template) || parameters == null || parameters.Length == 0)
            return template;

        return string.Format(CultureInfo.InvariantCulture, template, parameters.Select(FormatParameter).ToArray<object>());
    }

    /// <summary>
    /// Turns a key parameter into text: an entity by its id, a sequence as a comma-separated list.
    /// </summary>
    private static string FormatParameter(object parameter)
    {
        return parameter switch
        {
            null => "null",
            string text => text,
            BaseEntity entity => entity.Id.ToString(CultureInfo.InvariantCulture),
            IEnumerable items => string.Join(",", items.Cast<object>().Select(FormatParameter)),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => parameter.ToString()
        };
    }
}

// Stand-in for nopCommerce's Nop.Core: an in-memory IStaticCacheManager.
using System.Collections.Concurrent;
using Microsoft.Extensions.Caching.Memory;

namespace Nop.Core.Caching;

/// <summary>
/// <see cref="IStaticCacheManager"/> over <see cref="IMemoryCache"/>. The keys in use are tracked
/// so that they can be removed by prefix.
/// </summary>
public class MemoryCacheManager : IStaticCacheManager
{
    private readonly IMemoryCache _memoryCache;
    private readonly ConcurrentDictionary<string, IReadOnlyList<string>> _keys = new(StringComparer.OrdinalIgnoreCase);

    public MemoryCacheManager(IMemoryCache memoryCache)
    {
        _memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
    }

    public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(acquire);

        if (_memoryCache.TryGetValue(key.Key, out var cached) && cached is T value)
            return value;

        var result = await acquire();
        if (result != null)
            Set(key, result);

        return result;
    }

    public Task<T> GetAsync<T>(CacheKey key, T defaultValue = default)
    {
        ArgumentNullException.ThrowIfNull(key);

        return Task.FromResult(_memoryCache.TryGetValue(key.Key, out var cached) && cached is T value ? value : defaultValue);
    }

    public Task SetAsync<T>(CacheKey key, T data)
    {
        ArgumentNullException.ThrowIfNull(key);

        if (data != null)
            Set(key, data);

        return Task.CompletedTask;
    }

    public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
    {
        var formattedPrefix = CacheKey.Format(prefix, prefixParameters);
        if (string.IsNullOrEmpty(formattedPrefix))
            return Task.CompletedTask;

        bool Matches(string text) => text.StartsWith(formattedPrefix, StringComparison.OrdinalIgnoreCase);

        foreach (var (key, prefixes) in _keys)
        {
            if (Matches(key) || prefixes.Any(Matches))
                Remove(key);
        }

        return Task.CompletedTask;
    }

    public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters)
    {
        ArgumentNullException.ThrowIfNull(cacheKey);

        return cacheKey.Create(cacheKeyParameters);
    }

    private void Set(CacheKey key, object data)
    {
        if (key.CacheTime <= 0 || string.IsNullOrEmpty(key.Key))
            return;

        var options = new MemoryCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(key.CacheTime) };
        options.RegisterPostEvictionCallback((evictedKey, _, reason, _) =>
        {
            // A replaced entry is still cached under the same key, so only real evictions untrack it.
            if (reason != EvictionReason.Replaced)
                _keys.TryRemove((string)evictedKey, out _);
        });

        _keys[key.Key] = key.Prefixes.ToList();
        _memoryCache.Set(key.Key, data, options);
    }

    private void Remove(string key)
    {
        _memoryCache.Remove(key);
        _keys.TryRemove(key, out _);
    }
}

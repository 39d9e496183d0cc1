// Stand-in for nopCommerce's Nop.Core: the cache manager and the distributed lock interfaces.
namespace Nop.Core.Caching;

/// <summary>
/// Cache shared by the whole application.
/// </summary>
public interface IStaticCacheManager
{
    /// <summary>
    /// Gets a cached value, or runs <paramref name="acquire"/> and caches its result.
    /// </summary>
    Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);

    /// <summary>
    /// Gets a cached value, or <paramref name="defaultValue"/> when the key is not cached.
    /// </summary>
    Task<T> GetAsync<T>(CacheKey key, T defaultValue = default);

    /// <summary>
    /// Caches a value for the key's cache time.
    /// </summary>
    Task SetAsync<T>(CacheKey key, T data);

    /// <summary>
    /// Removes every cached value whose key or one of whose prefixes starts with the formatted prefix.
    /// </summary>
    Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);

    /// <summary>
    /// Formats a key template with its parameters, keeping the key's cache time.
    /// </summary>
    CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
}

/// <summary>
/// Runs an action under a named lock.
/// </summary>
public interface ILocker
{
    /// <summary>
    /// Runs <paramref name="action"/> if the lock on <paramref name="resource"/> is free.
    /// </summary>
    /// <returns>False when the lock was held by someone else and the action did not run.</returns>
    Task<bool> PerformActionWithLockAsync(string resource, TimeSpan expirationTime, Func<Task> action);
}

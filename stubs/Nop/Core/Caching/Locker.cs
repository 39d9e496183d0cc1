// Stand-in for nopCommerce's Nop.Core: an in-process ILocker.
using System.Collections.Concurrent;

namespace Nop.Core.Caching;

/// <summary>
/// Named locks of this process; a lock not released by its expiration time may be taken again.
/// </summary>
public class Locker : ILocker
{
    private readonly ConcurrentDictionary<string, Lease> _leases = new();

    public async Task<bool> PerformActionWithLockAsync(string resource, TimeSpan expirationTime, Func<Task> action)
    {
        ArgumentNullException.ThrowIfNull(resource);
        ArgumentNullException.ThrowIfNull(action);

        var now = DateTime.UtcNow;
        var lease = new Lease(now + expirationTime);
        var current = _leases.GetOrAdd(resource, lease);
        if (current != lease && (current.ExpiresOnUtc > now || !_leases.TryUpdate(resource, lease, current)))
            return false;

        try
        {
            await action();
        }
        finally
        {
            _leases.TryRemove(new KeyValuePair<string, Lease>(resource, lease));
        }

        return true;
    }

    /// <summary>
    /// A held lock; compared by reference, so only its holder releases it.
    /// </summary>
    private sealed class Lease(DateTime expiresOnUtc)
    {
        public DateTime ExpiresOnUtc { get; } = expiresOnUtc;
    }
}

using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface ISocialEventLogService
{
    /// <summary>
    /// One trace id ties together the log entries of a single processing run.
    /// </summary>
    string GenerateTraceId();

    /// <summary>
    /// The context object is stored with the entry; account and status are optional filters for
    /// later searches.
    /// </summary>
    Task LogAsync(
        int storeId,
        string traceId,
        SocialEventLogLevel level,
        string step,
        string message,
        object context = null,
        int? socialAccountId = null,
        int statusId = 0);

    Task<SocialEventLog> GetLogByIdAsync(int id);

    Task<IPagedList<SocialEventLog>> SearchLogAsync(
        int storeId = 0,
        SocialEventLogLevel? level = null,
        string traceId = null,
        int? socialAccountId = null,
        DateTime? createdOnFromUtc = null,
        DateTime? createdOnToUtc = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue);

    /// <summary>
    /// Deletes entries older than the retention days and returns the count. A store id of zero
    /// purges every store's entries unless <paramref name="storeEntriesOnly"/> is set.
    /// </summary>
    Task<int> PurgeOldEntriesAsync(int storeId, int retentionDays, bool storeEntriesOnly = false);

    /// <summary>
    /// A store id of zero does not limit deletion to one store.
    /// </summary>
    Task<int> DeleteByIdsAsync(IEnumerable<int> ids, int storeId = 0);

    /// <summary>
    /// With the default store id of zero, this clears the log of every store.
    /// </summary>
    Task<int> DeleteAllAsync(int storeId = 0);
}

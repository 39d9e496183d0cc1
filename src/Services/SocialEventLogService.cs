/*
 * Writes and manages diagnostic log rows, each tied to a store, trace id, level and step. A flow
 * creates a trace id with GenerateTraceId and passes it to each of its LogAsync calls, so
 * SearchLogAsync's trace filter can find the rows together. The purge and delete methods remove
 * rows by age, id or store.
 */
using System.Text.Json;
using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public class SocialEventLogService : ISocialEventLogService
{
    private readonly IRepository<SocialEventLog> _logRepository;

    public SocialEventLogService(IRepository<SocialEventLog> logRepository)
    {
        _logRepository = logRepository;
    }

    /// <summary>
    /// Format "N" gives 32 hexadecimal digits without hyphens.
    /// </summary>
    public string GenerateTraceId() => Guid.NewGuid().ToString("N");

    public async Task LogAsync(
        int storeId,
        string traceId,
        SocialEventLogLevel level,
        string step,
        string message,
        object? context = null,
        int? socialAccountId = null,
        int statusId = 0)
    {
        var entry = new SocialEventLog
        {
            StoreId = storeId,
            TraceId = traceId,
            Level = level,
            Step = step,
            Message = message,
            ContextJson = context is null ? null : JsonSerializer.Serialize(context),
            SocialAccountId = socialAccountId,
            StatusId = statusId,
            CreatedOnUtc = DateTime.UtcNow
        };

        await _logRepository.InsertAsync(entry, false);
    }

    public async Task<SocialEventLog?> GetLogByIdAsync(int id)
    {
        return await _logRepository.GetByIdAsync(id);
    }

    public async Task<IPagedList<SocialEventLog>> SearchLogAsync(
        int storeId = 0,
        SocialEventLogLevel? level = null,
        string? traceId = null,
        int? socialAccountId = null,
        DateTime? createdOnFromUtc = null,
        DateTime? createdOnToUtc = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue)
    {
        var query = _logRepository.Table;

        // Unlike the opt-out search, a positive store id matches only that store's rows and not
        // rows with StoreId 0. Both date bounds below are inclusive.
        if (storeId > 0)
            query = query.Where(entry => entry.StoreId == storeId);

        if (level.HasValue)
        {
            // The filter compares the stored LevelId column with the enum's integer value.
            var levelId = (int)level.Value;
            query = query.Where(entry => entry.LevelId == levelId);
        }

        if (!string.IsNullOrWhiteSpace(traceId))
            query = query.Where(entry => entry.TraceId == traceId);

        if (socialAccountId.HasValue)
            query = query.Where(entry => entry.SocialAccountId == socialAccountId.Value);

        if (createdOnFromUtc.HasValue)
            query = query.Where(entry => entry.CreatedOnUtc >= createdOnFromUtc.Value);

        if (createdOnToUtc.HasValue)
            query = query.Where(entry => entry.CreatedOnUtc <= createdOnToUtc.Value);

        query = query.OrderByDescending(entry => entry.CreatedOnUtc).ThenByDescending(entry => entry.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    public async Task<int> PurgeOldEntriesAsync(int storeId, int retentionDays, bool storeEntriesOnly = false)
    {
        if (retentionDays <= 0)
            return 0;

        // Because && binds tighter than ||, the filter reads (storeId <= 0 && !storeEntriesOnly)
        // || StoreId == storeId. Example: with retentionDays 30, storeId 0 and storeEntriesOnly
        // true, only rows older than 30 days whose StoreId is 0 are deleted. Rows exactly at the
        // threshold are kept.
        var threshold = DateTime.UtcNow.AddDays(-retentionDays);

        // A storeId of 0 or less purges old entries for all stores, unless only its own are asked.
        return await _logRepository.DeleteAsync(
            entry => entry.CreatedOnUtc < threshold && (storeId <= 0 && !storeEntriesOnly || entry.StoreId == storeId));
    }

    public async Task<int> DeleteByIdsAsync(IEnumerable<int> ids, int storeId = 0)
    {
        // A null id list returns 0 through the null-conditional, and duplicate ids are removed
        // first. A store id of 0 or less skips the store check.
        var idList = ids?.Distinct().ToList();

        if (idList is null || idList.Count == 0)
            return 0;

        return await _logRepository.DeleteAsync(
            entry => idList.Contains(entry.Id) && (storeId <= 0 || entry.StoreId == storeId));
    }

    public async Task<int> DeleteAllAsync(int storeId = 0)
    {
        // A store id of 0 or less deletes every row of every store.
        return await _logRepository.DeleteAsync(entry => storeId <= 0 || entry.StoreId == storeId);
    }
}

/*
 * Records inbound message ids per store and social account so that a message is handled only once.
 * Callers check a message with HasProcessedAsync and record it with MarkProcessedAsync, and
 * PurgeOldAsync deletes records by age.
 */
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <summary>
/// Inbound message id deduplication service.
/// </summary>
public class InstagramProcessedMessageService : IInstagramProcessedMessageService
{
    #region Fields

    private readonly IRepository<InstagramProcessedMessage> _processedMessageRepository;

    #endregion

    #region Ctor

    public InstagramProcessedMessageService(IRepository<InstagramProcessedMessage> processedMessageRepository)
    {
        _processedMessageRepository = processedMessageRepository;
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    public virtual Task<bool> HasProcessedAsync(int storeId, int socialAccountId, string messageId)
    {
        // An empty message id is never reported as processed, and MarkProcessedAsync never stores
        // one, so such messages are not deduplicated.
        if (string.IsNullOrEmpty(messageId))
            return Task.FromResult(false);

        return _processedMessageRepository.Table.AnyAsync(entry =>
            entry.StoreId == storeId
            && entry.SocialAccountId == socialAccountId
            && entry.MessageId == messageId);
    }

    /// <inheritdoc />
    public virtual async Task MarkProcessedAsync(int storeId, int socialAccountId, string messageId)
    {
        if (string.IsNullOrEmpty(messageId))
            return;

        // Checking first skips the insert in the usual case. The catch filter handles a concurrent
        // insert between this check and the insert: the exception is swallowed only if the row now
        // exists, and is rethrown otherwise.
        if (await HasProcessedAsync(storeId, socialAccountId, messageId))
            return;

        try
        {
            await _processedMessageRepository.InsertAsync(new InstagramProcessedMessage
            {
                StoreId = storeId,
                SocialAccountId = socialAccountId,
                MessageId = messageId,
                ProcessedOnUtc = DateTime.UtcNow
            }, false);
        }
        catch (Exception) when (HasProcessedAsync(storeId, socialAccountId, messageId).GetAwaiter().GetResult())
        {
            //already recorded by a concurrent call
        }
    }

    /// <inheritdoc />
    public virtual async Task<int> PurgeOldAsync(int storeId, int retentionDays)
    {
        // retentionDays below 1 is raised to 1; for example, 0 purges records older than one day.
        var threshold = DateTime.UtcNow.AddDays(-Math.Max(1, retentionDays));

        // Stale rows are loaded into memory and then deleted as a list, so the count of that list
        // is the result.
        var stale = await _processedMessageRepository.Table
            .Where(entry => entry.StoreId == storeId && entry.ProcessedOnUtc < threshold)
            .ToListAsync();

        if (stale.Count == 0)
            return 0;

        await _processedMessageRepository.DeleteAsync(stale);

        return stale.Count;
    }

    #endregion
}

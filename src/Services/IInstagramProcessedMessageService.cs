/*
 * Records message ids per store and account, checks whether one was already seen, and purges
 * records older than a retention in days.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramProcessedMessageService
{
    Task<bool> HasProcessedAsync(int storeId, int socialAccountId, string messageId);

    Task MarkProcessedAsync(int storeId, int socialAccountId, string messageId);

    Task<int> PurgeOldAsync(int storeId, int retentionDays);
}

/*
 * Per-store batch jobs: process events, send pending replies, expire conversations, and reset
 * trial data with a returned count.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramAutomationService
{
    Task ProcessEventsAsync(int storeId);

    Task SendPendingAsync(int storeId);

    Task ExpireConversationsAsync(int storeId);

    Task<int> ResetTrialArtifactsAsync(int storeId);
}

/*
 * Polls conversations for one store in a single call.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramConversationPoller
{
    Task PollAsync(int storeId);
}

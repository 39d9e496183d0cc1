/*
 * Declares looking up the owner's language id for a given store.
 */
using System.Threading.Tasks;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;

public interface INotificationLanguageResolver
{
    Task<int> GetOwnerLanguageIdAsync(int storeId);
}

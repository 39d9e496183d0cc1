/*
 * Reads and updates stored events: lookup by id, a paged search filtered by store, status and
 * platform, and a store's events in Received state.
 */
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramEventService
{
    Task<InstagramEvent> GetEventByIdAsync(int eventId);

    /// <summary>
    /// With the default pageSize of int.MaxValue, an unpaged call gets everything in one page.
    /// </summary>
    Task<IPagedList<InstagramEvent>> SearchEventsAsync(
        int storeId = 0,
        InstagramEventStatus? status = null,
        SocialPlatform? platform = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue);

    Task<IList<InstagramEvent>> GetReceivedEventsAsync(int storeId);

    Task UpdateEventAsync(InstagramEvent instagramEvent);
}

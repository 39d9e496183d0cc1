using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public class InstagramEventService : IInstagramEventService
{
    private readonly IRepository<InstagramEvent> _eventRepository;

    public InstagramEventService(IRepository<InstagramEvent> eventRepository)
    {
        _eventRepository = eventRepository;
    }

    /// <summary>
    /// Gets a webhook event by its identifier.
    /// </summary>
    /// <param name="eventId">The event identifier.</param>
    /// <returns>The event; <c>null</c> when not found.</returns>
    public async Task<InstagramEvent> GetEventByIdAsync(int eventId)
    {
        return await _eventRepository.GetByIdAsync(eventId, cache => default);
    }

    /// <summary>
    /// Queries webhook events with optional filtering.
    /// </summary>
    /// <param name="storeId">The store identifier; <c>0</c> for all.</param>
    /// <param name="status">The event status to filter by; <c>null</c> for all statuses.</param>
    /// <param name="platform">The originating platform to filter by; <c>null</c> for all platforms.</param>
    /// <param name="pageIndex">The zero-based page index.</param>
    /// <param name="pageSize">The page size.</param>
    /// <returns>A page of events ordered by reception date (newest first).</returns>
    public async Task<IPagedList<InstagramEvent>> SearchEventsAsync(int storeId = 0, InstagramEventStatus? status = null,
        SocialPlatform? platform = null, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _eventRepository.Table;

        // Zero or a negative store id applies no store filter.
        if (storeId > 0)
            query = query.Where(item => item.StoreId == storeId);
        if (status.HasValue)
        {
            var statusId = (int)status.Value;
            query = query.Where(item => item.StatusId == statusId);
        }

        if (platform.HasValue)
        {
            var platformId = (int)platform.Value;
            query = query.Where(item => item.PlatformId == platformId);
        }

        // Id breaks ties between events received at the same instant, which the poller produces
        // since it stamps one time per conversation sweep, giving pages a stable order.
        query = query.OrderByDescending(item => item.ReceivedOnUtc).ThenByDescending(item => item.Id);

        // The default page size of int.MaxValue returns everything in one page.
        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Gets the events of a store awaiting processing.
    /// </summary>
    /// <param name="storeId">The store identifier.</param>
    /// <returns>The received events ordered by reception date.</returns>
    public async Task<IList<InstagramEvent>> GetReceivedEventsAsync(int storeId)
    {
        var receivedId = (int)InstagramEventStatus.Received;

        return await _eventRepository.Table
            .Where(item => item.StoreId == storeId && item.StatusId == receivedId)
            .OrderBy(item => item.ReceivedOnUtc)
            .ToListAsync();
    }

    /// <summary>
    /// Updates a webhook event.
    /// </summary>
    /// <param name="instagramEvent">The event.</param>
    public async Task UpdateEventAsync(InstagramEvent instagramEvent)
    {
        ArgumentNullException.ThrowIfNull(instagramEvent);

        await _eventRepository.UpdateAsync(instagramEvent);
    }
}

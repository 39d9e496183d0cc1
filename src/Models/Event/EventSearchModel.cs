/*
 * Search filter for the event list: a status id to filter on and the select-list options offered
 * for it.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Event;

public record EventSearchModel : BaseSearchModel
{
    public EventSearchModel()
    {
        // Starts the list empty rather than null, so options can be added at once.
        AvailableStatuses = new List<SelectListItem>();
    }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Event.Fields.Status")]
    public int SearchStatusId { get; set; }

    public List<SelectListItem> AvailableStatuses { get; set; }
}

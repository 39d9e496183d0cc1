/*
 * Carries one page of EventModel rows, with paging data inherited from BasePagedListModel.
 */
using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Event;

public record EventListModel : BasePagedListModel<EventModel>
{
}

/*
 * Paged grid result holding FlowButtonModel rows for the button library.
 */
using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Library
{
    public record FlowButtonListModel : BasePagedListModel<FlowButtonModel>
    {
    }
}

using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.OptOut
{
    /// <summary>
    /// Represents an Instagram opt-out list model.
    /// </summary>
    public record OptOutListModel : BasePagedListModel<OptOutModel>
    {
    }
}

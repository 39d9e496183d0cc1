using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Log;

/// <summary>
/// Represents the log list model
/// </summary>
public record LogListModel : BasePagedListModel<LogModel>
{
    #region Ctor

    /// <summary>
    /// Paging fields come from BasePagedListModel; no extra state is set.
    /// </summary>
    public LogListModel()
    {
    }

    #endregion
}

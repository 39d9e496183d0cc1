using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.ApprovalQueue;

/// <summary>
/// Paged list model for the Approval Queue grid.
/// </summary>
public record PendingReplyListModel : BasePagedListModel<PendingReplyModel>
{
}

/*
 * Paged list container that carries FlowTemplateModel rows back to a listing grid.
 */
using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.FlowTemplate;

public record FlowTemplateListModel : BasePagedListModel<FlowTemplateModel>
{
}

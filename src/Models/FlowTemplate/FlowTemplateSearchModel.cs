/*
 * Flow template search filter whose SearchName reuses the Name field label; paging comes from
 * BaseSearchModel.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.FlowTemplate;

public record FlowTemplateSearchModel : BaseSearchModel
{
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.Name")]
    public string SearchName { get; set; }
}

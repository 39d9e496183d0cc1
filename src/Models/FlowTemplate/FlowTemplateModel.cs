/*
 * Carries one flow template between code and views: editable fields labelled by localization
 * resource keys, plus name strings and a business category option list. Only the option list gets
 * a value on construction; every other property keeps its type default until a caller sets it.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.FlowTemplate;

public record FlowTemplateModel : BaseNopEntityModel
{
    public FlowTemplateModel()
    {
        // Starting with an empty list rather than null lets a view enumerate the options even when
        // none were loaded.
        AvailableBusinessCategories = new List<SelectListItem>();
    }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.Name")]
    public string Name { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.Description")]
    public string Description { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.FlowJson")]
    public string FlowJson { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.ResponseMode")]
    public int ResponseModeId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.BusinessCategory")]
    public int BusinessCategoryId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.Active")]
    public bool Active { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    public string ResponseModeName { get; set; }

    public string BusinessCategoryName { get; set; }

    public IList<SelectListItem> AvailableBusinessCategories { get; set; }
}

/*
 * Grid filter for the button library, adding a label text box to the paging fields that
 * BaseSearchModel supplies.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Library
{
    public record FlowButtonSearchModel : BaseSearchModel
    {
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Button.Fields.Label")]
        public string SearchLabel { get; set; }
    }
}

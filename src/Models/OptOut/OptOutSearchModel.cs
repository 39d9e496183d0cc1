/*
 * Adds a user-name filter to the base search model used by the opt-out list.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.OptOut
{
    /// <summary>
    /// Represents an Instagram opt-out search model.
    /// </summary>
    public record OptOutSearchModel : BaseSearchModel
    {
        #region Properties

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.OptOut.Fields.FromUser")]
        public string SearchFromUser { get; set; }

        #endregion
    }
}

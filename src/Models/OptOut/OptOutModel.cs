/*
 * Carries one opt-out entry between the admin views and controller: the chosen account id and its
 * label, the user name, the creation time, and the account choices offered when adding an entry.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.OptOut
{
    /// <summary>
    /// Represents an Instagram opt-out model.
    /// </summary>
    public record OptOutModel : BaseNopEntityModel
    {
        #region Ctor

        public OptOutModel()
        {
            // The list starts empty rather than null, so a view can enumerate it before any
            // accounts are filled in.
            AvailableAccounts = new List<SelectListItem>();
        }

        #endregion

        #region Properties

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.OptOut.Fields.Account")]
        public int SocialAccountId { get; set; }

        /// <summary>
        /// Shares its display resource with SocialAccountId, so both show the same caption.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.OptOut.Fields.Account")]
        public string AccountLabel { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.OptOut.Fields.FromUser")]
        public string FromUser { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.OptOut.Fields.CreatedOn")]
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Accounts shown when adding an opt-out.
        /// </summary>
        public List<SelectListItem> AvailableAccounts { get; set; }

        #endregion
    }
}

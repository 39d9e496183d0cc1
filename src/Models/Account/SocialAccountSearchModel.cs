using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Account
{
    /// <summary>
    /// Represents the search model for the social account list.
    /// </summary>
    public record SocialAccountSearchModel : BaseSearchModel
    {
        /// <summary>
        /// Search by username.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Account.Fields.Username")]
        public string SearchUsername { get; set; }
    }
}

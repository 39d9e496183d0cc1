using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Account
{
    /// <summary>
    /// Represents the paged list model of social accounts, inheriting nopCommerce's built-in BasePagedListModel.
    /// </summary>
    public record SocialAccountListModel : BasePagedListModel<SocialAccountModel>
    {
    }
}

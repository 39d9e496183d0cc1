using Microsoft.AspNetCore.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.License;

/// <summary>
/// The admin form model for submitting a license key.
/// </summary>
public record LicenseInputModel : BaseNopModel
{
    /// <summary>
    /// Gets or sets the license key entered by the admin.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.License.Fields.LicenseKey")]
    [NoTrim]
    public string LicenseKey { get; set; }
}

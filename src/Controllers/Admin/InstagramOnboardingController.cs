/*
 * Shows the guided-setup page: the model factory assembles the checklist model, and the action
 * renders it with the plugin's own view path.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

/// <summary>
/// Guided setup: the steps of the setup checklist with their status and a link to each screen.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class InstagramOnboardingController : BasePluginController
{
    private readonly InstagramAdminModelFactory _modelFactory;

    public InstagramOnboardingController(InstagramAdminModelFactory modelFactory)
    {
        _modelFactory = modelFactory;
    }

    /// <summary>
    /// Reuses the dashboard permission, so anyone who can open the dashboard can also see the setup
    /// steps.
    /// </summary>
    [CheckPermission(InstagramPermissionConfigManager.DASHBOARD)]
    public async Task<IActionResult> Index()
    {
        var model = await _modelFactory.PrepareOnboardingModelAsync();
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramOnboarding/Index.cshtml", model);
    }
}

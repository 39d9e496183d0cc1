/*
 * Serves the plugin's admin dashboard. The single Index action finds the current store, asks the
 * dashboard service to build a model for that store, and renders it with a fixed view path inside
 * the plugin folder.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Services.Dashboard;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class InstagramDashboardController : BasePluginController
{
    #region Fields

    private readonly IInstagramDashboardService _dashboardService;
    private readonly IStoreContext _storeContext;

    #endregion

    #region Ctor

    public InstagramDashboardController(
        IInstagramDashboardService dashboardService,
        IStoreContext storeContext)
    {
        _dashboardService = dashboardService;
        _storeContext = storeContext;
    }

    #endregion

    #region Methods

    [CheckPermission(InstagramPermissionConfigManager.DASHBOARD)]
    public async Task<IActionResult> Index()
    {
        // This uses the store from the current request context, not the active store-scope
        // configuration that the flow template controller reads, so the dashboard model is built
        // for the store being browsed.
        var storeId = (await _storeContext.GetCurrentStoreAsync()).Id;
        var model = await _dashboardService.PrepareDashboardModelAsync(storeId);
        return View(
            "~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramDashboard/Index.cshtml",
            model);
    }

    #endregion
}

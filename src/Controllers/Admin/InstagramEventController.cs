/*
 * Lets admins browse and inspect recorded events. The GET List renders the search page, the POST
 * List returns a page of results as JSON, and Details shows one event. All three actions need the
 * events permission and hand model building to the shared admin model factory.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Models.Event;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class InstagramEventController : BasePluginController
{
    #region Fields

    private readonly IInstagramEventService _eventService;
    private readonly InstagramAdminModelFactory _modelFactory;

    #endregion

    #region Ctor

    public InstagramEventController(
        IInstagramEventService eventService,
        InstagramAdminModelFactory modelFactory)
    {
        _eventService = eventService;
        _modelFactory = modelFactory;
    }

    #endregion

    #region Methods

    [CheckPermission(InstagramPermissionConfigManager.EVENTS)]
    public async Task<IActionResult> List()
    {
        // A fresh search model goes to the factory so it can fill its defaults before the first
        // render.
        var searchModel = await _modelFactory.PrepareEventSearchModelAsync(new EventSearchModel());
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramEvent/List.cshtml", searchModel);
    }

    /// <summary>
    /// This shares its route with the GET List but answers with JSON instead of a view, so the HTTP
    /// verb decides which overload runs.
    /// </summary>
    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.EVENTS)]
    public async Task<IActionResult> List(EventSearchModel searchModel)
    {
        var model = await _modelFactory.PrepareEventListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission(InstagramPermissionConfigManager.EVENTS)]
    public async Task<IActionResult> Details(int id)
    {
        var entity = await _eventService.GetEventByIdAsync(id);
        // An unknown or deleted id sends the admin back to the list instead of showing an error
        // page.
        if (entity == null)
            return RedirectToAction(nameof(List));

        var model = await _modelFactory.PrepareEventModelAsync(entity, true);
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramEvent/Details.cshtml", model);
    }

    #endregion
}

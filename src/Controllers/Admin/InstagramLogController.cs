/*
 * Serves the admin screens for the automation's event log, always acting on the store chosen in
 * the admin store-scope switcher. The GET List renders an empty search form, and the grid on that
 * page posts back to the POST List, which returns a page of entries as JSON built by the model
 * factory. Details shows one entry. Purge, DeleteSelected and ClearAll remove entries through the
 * event log service, and each first reads the active store scope so a deletion stays inside that
 * scope. One shared logs permission gates every action.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Models.Log;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

/// <summary>
/// The automation's own activity log of the current store scope: list, one entry, and clean-up.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class InstagramLogController : BasePluginController
{
    /// <summary>
    /// One permission string guards every action here, including reading, purging and clearing, so
    /// granting it grants all of them.
    /// </summary>
    private const string LOGS_PERMISSION = "Misc.InstagramAutomation.Logs";

    private readonly ISocialEventLogService _eventLogService;
    private readonly ISettingService _settingService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IStoreContext _storeContext;
    private readonly InstagramAdminModelFactory _modelFactory;

    public InstagramLogController(
        ISocialEventLogService eventLogService,
        ISettingService settingService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IStoreContext storeContext,
        InstagramAdminModelFactory modelFactory)
    {
        _eventLogService = eventLogService;
        _settingService = settingService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _storeContext = storeContext;
        _modelFactory = modelFactory;
    }

    [CheckPermission(LOGS_PERMISSION)]
    public async Task<IActionResult> List()
    {
        var searchModel = await _modelFactory.PrepareLogSearchModelAsync(new LogSearchModel());
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLog/List.cshtml", searchModel);
    }

    [HttpPost]
    [CheckPermission(LOGS_PERMISSION)]
    public async Task<IActionResult> List(LogSearchModel searchModel)
    {
        return Json(await _modelFactory.PrepareLogListModelAsync(searchModel));
    }

    [CheckPermission(LOGS_PERMISSION)]
    public async Task<IActionResult> Details(int id)
    {
        var model = await _modelFactory.PrepareLogModelAsync(id);
        // A null model, for example for an id that no longer exists after a purge, sends the user
        // back to the list instead of rendering an empty details view.
        if (model is null)
            return RedirectToAction(nameof(List));

        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLog/Details.cshtml", model);
    }

    /// <summary>
    /// Deletes the entries older than the configured retention period.
    /// </summary>
    [HttpPost]
    [CheckPermission(LOGS_PERMISSION)]
    public async Task<IActionResult> Purge()
    {
        // Scope 0 means the all-stores configuration. The same id selects both the settings and
        // the entries to purge, so the retention period loaded for a store applies to that store's
        // entries.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
        await _eventLogService.PurgeOldEntriesAsync(storeId, settings.EventLogRetentionDays);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Log.Purged"));

        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    [CheckPermission(LOGS_PERMISSION)]
    public async Task<IActionResult> DeleteSelected(ICollection<int> selectedIds)
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // A missing selection binds as null and becomes an empty collection, so the service
        // receives no ids rather than null. The returned count goes back in a JSON body together
        // with the message, with no redirect or notification.
        var deleted = await _eventLogService.DeleteByIdsAsync(selectedIds ?? [], storeId);

        return Json(new
        {
            success = true,
            deleted,
            message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Log.DeletedSelected")
        });
    }

    [HttpPost]
    [CheckPermission(LOGS_PERMISSION)]
    public async Task<IActionResult> ClearAll()
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Removes every entry of the current scope regardless of age, unlike Purge, which keeps
        // entries inside the retention period.
        await _eventLogService.DeleteAllAsync(storeId);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Log.Cleared"));

        return RedirectToAction(nameof(List));
    }
}

/*
 * Manages the list of users excluded from automated messages, within the active store scope. The
 * GET List renders the search form, and the grid posts to the POST List for JSON rows. Create adds
 * an entry under the current scope and Delete removes one by id; both redirect back to the list
 * with a notice. The model factory prepares every model, including a rejected create form so it
 * can be shown again.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Models.OptOut;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

/// <summary>
/// Users excluded from automated messages. There is no opt-out permission of its own; the menu
/// gives this screen the approval-queue permission.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class InstagramOptOutController : BasePluginController
{
    /// <summary>
    /// The value names the approval-queue permission, so users with access to the queue also manage
    /// opt-outs.
    /// </summary>
    private const string APPROVAL_QUEUE_PERMISSION = "Misc.InstagramAutomation.ApprovalQueue";

    private readonly IOptOutService _optOutService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IStoreContext _storeContext;
    private readonly InstagramAdminModelFactory _modelFactory;

    public InstagramOptOutController(
        IOptOutService optOutService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IStoreContext storeContext,
        InstagramAdminModelFactory modelFactory)
    {
        _optOutService = optOutService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _storeContext = storeContext;
        _modelFactory = modelFactory;
    }

    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> List()
    {
        var searchModel = await _modelFactory.PrepareOptOutSearchModelAsync(new OptOutSearchModel());
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramOptOut/List.cshtml", searchModel);
    }

    [HttpPost]
    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> List(OptOutSearchModel searchModel)
    {
        return Json(await _modelFactory.PrepareOptOutListModelAsync(searchModel));
    }

    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> Create()
    {
        var model = await _modelFactory.PrepareOptOutModelAsync(new OptOutModel(), null, true);
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramOptOut/Create.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> Create(OptOutModel model)
    {
        if (!ModelState.IsValid)
        {
            // The posted model goes back through the factory with the same arguments as the GET.
            // The form shown again keeps what the user typed and gets whatever the factory adds.
            model = await _modelFactory.PrepareOptOutModelAsync(model, null, true);
            return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramOptOut/Create.cshtml", model);
        }

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // The entry is stored for the chosen account and user under the scope selected in the
        // admin switcher, which is 0 when all stores are selected.
        await _optOutService.AddOptOutAsync(storeId, model.SocialAccountId, model.FromUser);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.OptOut.Created"));

        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> Delete(int id)
    {
        var optOut = await _optOutService.GetOptOutByIdAsync(id);
        // An unknown id, for instance one already deleted in another tab, returns to the list
        // silently with no notice.
        if (optOut is null)
            return RedirectToAction(nameof(List));

        await _optOutService.DeleteOptOutAsync(optOut);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.OptOut.Deleted"));

        return RedirectToAction(nameof(List));
    }
}

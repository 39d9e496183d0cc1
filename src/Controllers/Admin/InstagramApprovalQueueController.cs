/*
 * Serves the admin approval queue for pending Instagram replies. It provides the list page, a
 * details view, and AJAX actions that approve, reject, retry or delete one reply, delete every
 * failed reply of the active store scope, or close stuck trial conversations. Each single-reply
 * action first loads the reply by id, so a missing row yields a localized not-found ErrorJson. It
 * then calls the matching IInstagramPendingReplyService method, and a false result from that call
 * maps to its own error message. Store-wide actions take the store from the admin's active store
 * scope.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Models.ApprovalQueue;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

[Area(AreaNames.ADMIN)]
[AuthorizeAdmin(false)]
[AutoValidateAntiforgeryToken]
public class InstagramApprovalQueueController : BasePluginController
{
    /// <summary>
    /// Permission name checked by CheckPermission on every action of this controller.
    /// </summary>
    private const string APPROVAL_QUEUE_PERMISSION = "Misc.InstagramAutomation.ApprovalQueue";
    private const string INSTAGRAM_AUTOMATION_SYSTEM_NAME = "Misc.InstagramAutomation";

    private readonly IInstagramAutomationService _automationService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IInstagramPendingReplyService _pendingReplyService;
    private readonly IStoreContext _storeContext;
    private readonly InstagramAdminModelFactory _modelFactory;

    public InstagramApprovalQueueController(
        IInstagramAutomationService automationService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IInstagramPendingReplyService pendingReplyService,
        IStoreContext storeContext,
        InstagramAdminModelFactory modelFactory)
    {
        _automationService = automationService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _pendingReplyService = pendingReplyService;
        _storeContext = storeContext;
        _modelFactory = modelFactory;
    }

    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> List()
    {
        // The GET renders the page with its search model; the POST overload returns the rows as
        // JSON.
        var searchModel = await _modelFactory.PreparePendingReplySearchModelAsync(new PendingReplySearchModel());
        return View($"~/Plugins/{INSTAGRAM_AUTOMATION_SYSTEM_NAME}/Areas/Admin/Views/InstagramApprovalQueue/List.cshtml", searchModel);
    }

    [HttpPost]
    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> List(PendingReplySearchModel searchModel)
    {
        var model = await _modelFactory.PreparePendingReplyListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> Details(int id)
    {
        var pendingReply = await _pendingReplyService.GetPendingReplyByIdAsync(id);
        // An unknown id sends the browser back to the list without a message.
        if (pendingReply is null)
            return RedirectToAction(nameof(List));

        var model = await _modelFactory.PreparePendingReplyModelAsync(pendingReply);
        return View($"~/Plugins/{INSTAGRAM_AUTOMATION_SYSTEM_NAME}/Areas/Admin/Views/InstagramApprovalQueue/Details.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> Approve(int id)
    {
        // The lookup comes before ApproveAsync so that "not found" and "already resolved" get
        // separate messages. A false result from ApproveAsync is reported as already resolved.
        var pendingReply = await _pendingReplyService.GetPendingReplyByIdAsync(id);
        if (pendingReply is null)
        {
            var notFoundMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.PendingReply.NotFound");
            return ErrorJson(notFoundMessage);
        }

        if (!await _pendingReplyService.ApproveAsync(id))
        {
            var alreadyResolvedMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.PendingReply.AlreadyResolved");
            return ErrorJson(alreadyResolvedMessage);
        }

        return Json(new { success = true });
    }

    [HttpPost]
    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> Reject(int id)
    {
        // Same two-step check as Approve: first not found, then a false result from RejectAsync
        // reported as already resolved.
        var pendingReply = await _pendingReplyService.GetPendingReplyByIdAsync(id);
        if (pendingReply is null)
        {
            var notFoundMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.PendingReply.NotFound");
            return ErrorJson(notFoundMessage);
        }

        if (!await _pendingReplyService.RejectAsync(id))
        {
            var alreadyResolvedMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.PendingReply.AlreadyResolved");
            return ErrorJson(alreadyResolvedMessage);
        }

        return Json(new { success = true });
    }

    [HttpPost]
    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> Retry(int id)
    {
        var pendingReply = await _pendingReplyService.GetPendingReplyByIdAsync(id);
        if (pendingReply is null)
        {
            var notFoundMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.PendingReply.NotFound");
            return ErrorJson(notFoundMessage);
        }

        // A false result from RetryAsync is reported with the Retry.NotFailed text rather than the
        // already-resolved one.
        if (!await _pendingReplyService.RetryAsync(id))
        {
            var notFailedMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.PendingReply.Retry.NotFailed");
            return ErrorJson(notFailedMessage);
        }

        return Json(new { success = true });
    }

    [HttpPost]
    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> Delete(int id)
    {
        var pendingReply = await _pendingReplyService.GetPendingReplyByIdAsync(id);
        if (pendingReply is null)
        {
            var notFoundMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.PendingReply.NotFound");
            return ErrorJson(notFoundMessage);
        }

        // Deletion is given the loaded entity, not the id, and success is returned as soon as the
        // call completes.
        await _pendingReplyService.DeletePendingReplyAsync(pendingReply);

        return Json(new { success = true });
    }

    [HttpPost]
    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> DeleteFailed()
    {
        // The bulk delete is scoped to the admin's active store scope, not to the rows currently
        // shown in the grid.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        await _pendingReplyService.DeleteFailedAsync(storeId);

        return Json(new { success = true });
    }

    [HttpPost]
    [CheckPermission(APPROVAL_QUEUE_PERMISSION)]
    public async Task<IActionResult> CloseStuckTrialConversations()
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // The returned count fills the result template. Example: 3 closed conversations give the
        // template with its placeholder replaced by 3.
        var closed = await _automationService.ResetTrialArtifactsAsync(storeId);
        var template = await _localizationService
            .GetResourceAsync("Plugins.Misc.InstagramAutomation.PendingReply.CloseStuckTrials.Result");

        return Json(new { success = true, message = string.Format(template, closed) });
    }
}

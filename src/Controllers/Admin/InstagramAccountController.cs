/*
 * Provides admin create, read, update and delete for Instagram social accounts in the active store
 * scope, plus AJAX actions to pick the platform default and to test a connection. GET actions
 * build models through InstagramAdminModelFactory and render plugin views by absolute path. POST
 * actions validate the form and write through IInstagramAccountService. Create, Edit and Delete
 * report back with a notification and a redirect, while List, SetDefault and TestConnection answer
 * with JSON. Create refuses a second account for a store the license service reports as
 * unlicensed. A successful connection test also subscribes the account to webhook fields and
 * appends that outcome to the same HTML message.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Licensing;
using Nop.Plugin.Misc.InstagramAutomation.Models.Account;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

/// <summary>
/// Admin area only; AutoValidateAntiforgeryToken makes every POST below require an antiforgery
/// token, so the views' AJAX calls must send one.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin(false)]
[AutoValidateAntiforgeryToken]
public class InstagramAccountController : BasePluginController
{
    /// <summary>
    /// Permission name checked by CheckPermission on every action of this controller.
    /// </summary>
    private const string ACCOUNTS_PERMISSION = "Misc.InstagramAutomation.Accounts";
    /// <summary>
    /// Plugin folder name used only to build the absolute view paths below.
    /// </summary>
    private const string INSTAGRAM_AUTOMATION_SYSTEM_NAME = "Misc.InstagramAutomation";

    private readonly IInstagramAccountService _accountService;
    private readonly IInstagramTokenService _tokenService;
    private readonly ILocalizationService _localizationService;
    private readonly IInstagramAutomationLicenseService _licenseService;
    private readonly INotificationService _notificationService;
    private readonly InstagramAdminModelFactory _modelFactory;
    private readonly IStoreContext _storeContext;

    public InstagramAccountController(
        IInstagramAccountService accountService,
        IInstagramTokenService tokenService,
        ILocalizationService localizationService,
        IInstagramAutomationLicenseService licenseService,
        INotificationService notificationService,
        InstagramAdminModelFactory modelFactory,
        IStoreContext storeContext)
    {
        _accountService = accountService;
        _tokenService = tokenService;
        _localizationService = localizationService;
        _licenseService = licenseService;
        _notificationService = notificationService;
        _modelFactory = modelFactory;
        _storeContext = storeContext;
    }

    [CheckPermission(ACCOUNTS_PERMISSION)]
    public async Task<IActionResult> List()
    {
        // The initial page only needs the search model; the rows are fetched later through the
        // POST overload.
        var searchModel = await _modelFactory.PrepareAccountSearchModelAsync(new SocialAccountSearchModel());
        return View($"~/Plugins/{INSTAGRAM_AUTOMATION_SYSTEM_NAME}/Areas/Admin/Views/InstagramAccount/List.cshtml", searchModel);
    }

    [HttpPost]
    [CheckPermission(ACCOUNTS_PERMISSION)]
    public async Task<IActionResult> List(SocialAccountSearchModel searchModel)
    {
        // Same action name as the GET List; this overload answers the search or paging request
        // with the list model serialized as JSON.
        var model = await _modelFactory.PrepareAccountListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission(ACCOUNTS_PERMISSION)]
    public async Task<IActionResult> Create()
    {
        // A null entity is passed because no account exists yet.
        var model = await _modelFactory.PrepareAccountModelAsync(new SocialAccountModel(), null);
        return View($"~/Plugins/{INSTAGRAM_AUTOMATION_SYSTEM_NAME}/Areas/Admin/Views/InstagramAccount/Create.cshtml", model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(ACCOUNTS_PERMISSION)]
    public async Task<IActionResult> Create(SocialAccountModel model, bool continueEditing)
    {
        if (!ModelState.IsValid)
        {
            // When the form is invalid, the posted model is run through the factory again and the
            // Create view is shown with the posted values still in it.
            model = await _modelFactory.PrepareAccountModelAsync(model, null);
            return View($"~/Plugins/{INSTAGRAM_AUTOMATION_SYSTEM_NAME}/Areas/Admin/Views/InstagramAccount/Create.cshtml", model);
        }

        // Trial gate: a single Instagram account per store while not licensed.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // The count query asks for page 0 with page size 1 and reads only TotalCount. Example: an
        // unlicensed store that already has one account gives TotalCount 1, and 1 >= 1 triggers
        // the error. A licensed store skips the count entirely because && short-circuits.
        if (!await _licenseService.IsStoreLicensedAsync(storeId)
            && (await _accountService.SearchAccountsAsync(storeId, null, null, false, 0, 1)).TotalCount >= 1)
        {
            // The localized text is formatted with the limit value 1 for its placeholder, then the
            // form is shown again with nothing saved.
            _notificationService.ErrorNotification(
                string.Format(await _localizationService.GetResourceAsync(
                    "Plugins.Misc.InstagramAutomation.License.Trial.AccountLimit"), 1));
            model = await _modelFactory.PrepareAccountModelAsync(model, null);
            return View($"~/Plugins/{INSTAGRAM_AUTOMATION_SYSTEM_NAME}/Areas/Admin/Views/InstagramAccount/Create.cshtml", model);
        }

        // New accounts are always Instagram and tied to the active store scope.
        // IsDefaultForPlatform starts false, and the flag is only switched through
        // SetDefaultForPlatformAsync once the account has been inserted.
        var account = new SocialAccount
        {
            StoreId = storeId,
            PlatformId = (int)SocialPlatform.Instagram,
            ExternalId = model.ExternalId,
            Username = model.Username,
            Label = model.Label,
            Active = model.Active,
            IsDefaultForPlatform = false,
            CreatedOnUtc = DateTime.UtcNow
        };

        await _accountService.InsertAccountAsync(account);

        // The form's default flag is not copied onto the entity; the default is applied in a
        // separate service call after the insert.
        if (model.IsDefaultForPlatform)
            await _accountService.SetDefaultForPlatformAsync(account);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.Created"));

        // ParameterBasedOnFormName sets continueEditing when the "save-continue" button posted the
        // form. True reopens Edit for the new account's Id; false returns to the list.
        if (!continueEditing)
            return RedirectToAction(nameof(List));

        return RedirectToAction(nameof(Edit), new { id = account.Id });
    }

    [CheckPermission(ACCOUNTS_PERMISSION)]
    public async Task<IActionResult> Edit(int id)
    {
        // An unknown id quietly returns to the list without a notification.
        var account = await _accountService.GetAccountByIdAsync(id);
        if (account is null)
            return RedirectToAction(nameof(List));

        var model = await _modelFactory.PrepareAccountModelAsync(new SocialAccountModel(), account);
        return View($"~/Plugins/{INSTAGRAM_AUTOMATION_SYSTEM_NAME}/Areas/Admin/Views/InstagramAccount/Edit.cshtml", model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(ACCOUNTS_PERMISSION)]
    public async Task<IActionResult> Edit(SocialAccountModel model, bool continueEditing)
    {
        // The account is looked up before ModelState is checked, so an id that no longer exists
        // redirects to the list even when the form is invalid.
        var account = await _accountService.GetAccountByIdAsync(model.Id);
        if (account is null)
            return RedirectToAction(nameof(List));

        if (!ModelState.IsValid)
        {
            model = await _modelFactory.PrepareAccountModelAsync(model, account);
            return View($"~/Plugins/{INSTAGRAM_AUTOMATION_SYSTEM_NAME}/Areas/Admin/Views/InstagramAccount/Edit.cshtml", model);
        }

        // PlatformId is forced back to Instagram on every save. StoreId, CreatedOnUtc and the
        // default flag are not taken from the form here.
        account.PlatformId = (int)SocialPlatform.Instagram;
        account.ExternalId = model.ExternalId;
        account.Username = model.Username;
        account.Label = model.Label;
        account.Active = model.Active;

        await _accountService.UpdateAccountAsync(account);

        // The stored flag, which the assignments above leave untouched, is compared with the
        // requested one. A change from false to true goes through SetDefaultForPlatformAsync. A
        // change from true to false clears the flag and saves a second time. An unchanged flag
        // causes no extra write.
        if (model.IsDefaultForPlatform && !account.IsDefaultForPlatform)
            await _accountService.SetDefaultForPlatformAsync(account);
        else if (!model.IsDefaultForPlatform && account.IsDefaultForPlatform)
        {
            account.IsDefaultForPlatform = false;
            await _accountService.UpdateAccountAsync(account);
        }

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.Updated"));

        if (!continueEditing)
            return RedirectToAction(nameof(List));

        return RedirectToAction(nameof(Edit), new { id = account.Id });
    }

    [HttpPost]
    [CheckPermission(ACCOUNTS_PERMISSION)]
    public async Task<IActionResult> Delete(int id)
    {
        var account = await _accountService.GetAccountByIdAsync(id);
        if (account is null)
            return RedirectToAction(nameof(List));

        // Both this path and the unknown-id path redirect to the list, but only a real delete
        // shows a success notification.
        await _accountService.DeleteAccountAsync(account);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.Deleted"));

        return RedirectToAction(nameof(List));
    }

    [HttpPost]
    [CheckPermission(ACCOUNTS_PERMISSION)]
    public async Task<IActionResult> SetDefault(int id)
    {
        // This is an AJAX endpoint, so an unknown id returns ErrorJson with the localized
        // not-found text instead of redirecting.
        var account = await _accountService.GetAccountByIdAsync(id);
        if (account is null)
        {
            var notFoundMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.NotFound");
            return ErrorJson(notFoundMessage);
        }

        // Making this account the default is left entirely to the service; the response only
        // reports success.
        await _accountService.SetDefaultForPlatformAsync(account);

        return Json(new { success = true });
    }

    [HttpPost]
    [CheckPermission(ACCOUNTS_PERMISSION)]
    public async Task<IActionResult> TestConnection(int id)
    {
        var account = await _accountService.GetAccountByIdAsync(id);
        if (account is null)
        {
            var notFoundMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.NotFound");
            return ErrorJson(notFoundMessage);
        }

        // The test returns Success along with Username or ExternalId, or an ErrorMessage, which
        // the branches below turn into text.
        var result = await _tokenService.TestConnectionAsync(account.Id, null);
        if (result.Success)
        {
            // Values from the remote side are HTML-encoded because the message is HTML: the
            // webhook line appended next starts with a line-break tag. Username falls back to
            // ExternalId when it is null.
            var message = string.Format(
                await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.TestConnection.Success"),
                WebUtility.HtmlEncode(result.Username ?? result.ExternalId));

            // Connection success also subscribes the account to webhook messaging.
            message += await BuildWebhookSubscriptionLineAsync(account.Id);

            return Json(new { success = true, message });
        }

        // On failure no webhook subscription is attempted; the encoded error text fills the Failed
        // template.
        var failedResourceString = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.TestConnection.Failed");
        var failedMessage = string.Format(failedResourceString, WebUtility.HtmlEncode(result.ErrorMessage));
        return Json(new { success = false, message = failedMessage });
    }

    /// <summary>
    /// Subscribes the account to its page's webhook messaging fields and returns an
    /// HTML snippet (leading &lt;br&gt;) describing the outcome, for appending to the
    /// Test Connection flash message.
    /// </summary>
    private async Task<string> BuildWebhookSubscriptionLineAsync(int accountId)
    {
        try
        {
            var result = await _tokenService.SubscribeWebhookFieldsAsync(accountId, null);
            if (result.Success)
            {
                // Null or empty SubscribedFields shows as "-". Example: the fields "a" and "b"
                // render as "a, b" before encoding.
                var fields = result.SubscribedFields is { Count: > 0 }
                    ? string.Join(", ", result.SubscribedFields)
                    : "-";
                var resource = await _localizationService
                    .GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.Webhooks.Subscribed");
                return "<br>" + string.Format(resource, WebUtility.HtmlEncode(fields));
            }

            // The service reported failure without throwing; its error text is encoded into the
            // Failed template.
            var failedResource = await _localizationService
                .GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.Webhooks.Failed");
            return "<br>" + string.Format(failedResource, WebUtility.HtmlEncode(result.ErrorMessage));
        }
        catch (Exception ex)
        {
            // Any exception becomes the same failure line, so a webhook problem never turns a
            // successful connection test into an error response.
            var failedResource = await _localizationService
                .GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.Webhooks.Failed");
            return "<br>" + string.Format(failedResource, WebUtility.HtmlEncode(ex.Message));
        }
    }
}

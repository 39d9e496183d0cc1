/*
 * Serves the admin page and AJAX calls for one account's access token: show the token page, save a
 * new token by form or AJAX, force a refresh, and test the connection. Each action first loads the
 * account by id. A missing account sends page actions back to the account list and AJAX actions a
 * JSON error. All token work goes through the token service, and every save stores type "bearer"
 * with no expiry. AJAX replies carry a success flag and a localized message. Outside text is
 * HTML-encoded before it is formatted into that message, since the message itself may contain
 * "<br>" markup.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Models.Token;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System.Net;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin
{
    /// <summary>
    /// Limits the controller to the admin area and to admin users, and checks the antiforgery token
    /// on every non-GET request, which covers all the POST actions below.
    /// </summary>
    [Area(AreaNames.ADMIN)]
    [AuthorizeAdmin]
    [AutoValidateAntiforgeryToken]
    public class InstagramTokenController : BasePluginController
    {
        #region Fields

        private readonly IInstagramAccountService _accountService;
        private readonly IInstagramTokenService _tokenService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Builds the token page model from an account, both for the first display and again when a
        /// posted form fails validation.
        /// </summary>
        private readonly InstagramAdminModelFactory _modelFactory;

        #endregion

        #region Ctor

        public InstagramTokenController(
            IInstagramAccountService accountService,
            IInstagramTokenService tokenService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            InstagramAdminModelFactory modelFactory)
        {
            _accountService = accountService;
            _tokenService = tokenService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _modelFactory = modelFactory;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the token page. The view is named by its full plugin path rather than found
        /// through the default view locations.
        /// </summary>
        [CheckPermission(InstagramPermissionConfigManager.TOKEN)]
        public async Task<IActionResult> Index(int accountId)
        {
            var account = await _accountService.GetAccountByIdAsync(accountId);
            if (account == null)
                return RedirectToAction("List", "InstagramAccount");

            var model = await _modelFactory.PrepareTokenModelAsync(account);
            return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramToken/Index.cshtml", model);
        }

        [HttpPost]
        [CheckPermission(InstagramPermissionConfigManager.TOKEN)]
        public async Task<IActionResult> Save(TokenModel model)
        {
            var account = await _accountService.GetAccountByIdAsync(model.AccountId);
            if (account == null)
                return RedirectToAction("List", "InstagramAccount");

            // Invalid input redisplays the page with a model rebuilt from the stored account
            // rather than the posted one; the validation errors remain in ModelState for the view
            // to show.
            if (!ModelState.IsValid)
            {
                var invalid = await _modelFactory.PrepareTokenModelAsync(account);
                return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramToken/Index.cshtml", invalid);
            }

            // The token type and expiry do not come from the form: every save uses "bearer" and a
            // null expiry.
            await _tokenService.SaveTokenAsync(
                accountId: account.Id,
                storeId: account.StoreId,
                accessToken: model.NewToken,
                tokenType: "bearer",
                expiresAtUtc: null);

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Token.Saved"));
            // Redirects after the post so a browser reload does not resubmit the token; the
            // success notice is shown on the reloaded page.
            return RedirectToAction("Index", new { accountId = account.Id });
        }

        /// <summary>
        /// AJAX form of Save with the same checks and save call, answering with JSON instead of a
        /// page.
        /// </summary>
        [HttpPost]
        [CheckPermission(InstagramPermissionConfigManager.TOKEN)]
        public async Task<IActionResult> SaveAjax(TokenModel model)
        {
            var account = await _accountService.GetAccountByIdAsync(model.AccountId);
            if (account == null)
                return Json(new
                {
                    success = false,
                    message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.NotFound")
                });

            // Any validation failure is reported with the required-token message, whichever field
            // actually failed.
            if (!ModelState.IsValid)
                return Json(new
                {
                    success = false,
                    message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Token.Fields.NewToken.Required")
                });

            await _tokenService.SaveTokenAsync(
                accountId: account.Id,
                storeId: account.StoreId,
                accessToken: model.NewToken,
                tokenType: "bearer",
                expiresAtUtc: null);

            return Json(new
            {
                success = true,
                message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Token.Saved")
            });
        }

        /// <summary>
        /// Forces a refresh on demand. Passing int.MaxValue as thresholdDays widens the expiry
        /// window as far as the parameter allows, so the default 10-day threshold does not hold
        /// back a manual refresh. A false result returns success false with the not-applicable
        /// message.
        /// </summary>
        [HttpPost]
        [CheckPermission(InstagramPermissionConfigManager.TOKEN)]
        public async Task<IActionResult> Refresh(int accountId)
        {
            var account = await _accountService.GetAccountByIdAsync(accountId);
            if (account == null)
                return ErrorJson(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.NotFound"));

            try
            {
                var refreshed = await _tokenService.RefreshIfExpiringAsync(account.Id, thresholdDays: int.MaxValue);

                var message = refreshed
                    ? await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Token.Refresh.Success")
                    : await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Token.Refresh.NotApplicable");

                return Json(new { success = refreshed, message });
            }
            catch (Exception ex)
            {
                // Exceptions from the refresh are caught here and their HTML-encoded message is
                // formatted into the localized failure text, so the caller still gets a JSON
                // answer.
                var message = string.Format(
                    await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Token.Refresh.Failed"),
                    WebUtility.HtmlEncode(ex.Message));
                return Json(new { success = false, message });
            }
        }

        /// <summary>
        /// Tests the connection and, only when that succeeds, tries to subscribe webhook fields in
        /// the same request; a failed test skips the subscription.
        /// </summary>
        [HttpPost]
        [CheckPermission(InstagramPermissionConfigManager.TOKEN)]
        public async Task<IActionResult> Test(int accountId)
        {
            var account = await _accountService.GetAccountByIdAsync(accountId);
            if (account == null)
                return ErrorJson(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.NotFound"));

            var result = await _tokenService.TestConnectionAsync(account.Id);
            if (result.Success)
            {
                // Shows the username when it is present, else the external id; for example, a null
                // username with external id "123" shows "123".
                var successText = string.Format(
                    await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.TestConnection.Success"),
                    WebUtility.HtmlEncode(result.Username ?? result.ExternalId));
                var combined = successText + await BuildWebhookSubscriptionLineAsync(account.Id);
                return Json(new { success = true, message = combined });
            }

            var failureMessage = string.Format(
                await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.TestConnection.Failed"),
                WebUtility.HtmlEncode(result.ErrorMessage));
            return Json(new { success = false, message = failureMessage });
        }

        /// <summary>
        /// Returns one extra line, always starting with "&lt;br&gt;", that describes the
        /// subscription result. It catches every exception, so a subscription error never turns a
        /// successful test into a failed request.
        /// </summary>
        private async Task<string> BuildWebhookSubscriptionLineAsync(int accountId)
        {
            try
            {
                var result = await _tokenService.SubscribeWebhookFieldsAsync(accountId);
                if (result.Success)
                {
                    // A null or empty field list prints "-"; otherwise the names are joined with
                    // ", ", so ["a", "b"] becomes "a, b" before HTML-encoding.
                    var fields = result.SubscribedFields is { Count: > 0 }
                        ? string.Join(", ", result.SubscribedFields)
                        : "-";
                    var text = string.Format(
                        await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.Webhooks.Subscribed"),
                        WebUtility.HtmlEncode(fields));
                    return "<br>" + text;
                }

                var failureText = string.Format(
                    await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.Webhooks.Failed"),
                    WebUtility.HtmlEncode(result.ErrorMessage));
                return "<br>" + failureText;
            }
            catch (Exception ex)
            {
                var failureText = string.Format(
                    await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.Webhooks.Failed"),
                    WebUtility.HtmlEncode(ex.Message));
                return "<br>" + failureText;
            }
        }

        #endregion
    }
}

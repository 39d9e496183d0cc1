/*
 * Lets an admin view and save the Meta app settings that the webhook needs, per store scope. The
 * GET Index loads InstagramAutomationSettings for the active scope and builds the public webhook
 * address from the store location and the named webhook route. It decrypts the verify token only
 * when asked with reveal=true. The POST Index writes the app id, and the encrypted secret when one
 * is given, back to the same scope. It then clears the settings cache once and redirects to the
 * GET, so a refresh does not post the form again.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Models.MetaApp;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

/// <summary>
/// The Meta app the webhook belongs to: its callback URL and verify token to copy into the app,
/// and the app id and secret the webhook checks signatures with.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class InstagramMetaAppController : BasePluginController
{
    private const string META_APP_PERMISSION = "Misc.InstagramAutomation.MetaApp";

    private readonly ISettingService _settingService;
    private readonly IEncryptionService _encryptionService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly IStoreContext _storeContext;
    private readonly IWebHelper _webHelper;

    public InstagramMetaAppController(
        ISettingService settingService,
        IEncryptionService encryptionService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        IStoreContext storeContext,
        IWebHelper webHelper)
    {
        _settingService = settingService;
        _encryptionService = encryptionService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _storeContext = storeContext;
        _webHelper = webHelper;
    }

    /// <param name="reveal">True to show the decrypted verify token.</param>
    [CheckPermission(META_APP_PERMISSION)]
    public async Task<IActionResult> Index(bool reveal = false)
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);

        // The secret is never decrypted for display; the form only learns whether one is stored.
        // The verify token stays null unless it is both revealed and present. Trimming the store
        // location's trailing slash avoids a double slash, since the route URL starts with one.
        var model = new MetaAppModel
        {
            ActiveStoreScopeConfiguration = storeId,
            WebhookUrl = _webHelper.GetStoreLocation().TrimEnd('/') + Url.RouteUrl(InstagramAutomationDefaults.WebhookRouteName),
            VerifyTokenRevealed = reveal,
            VerifyToken = reveal && !string.IsNullOrEmpty(settings.WebhookVerifyTokenEncrypted)
                ? _encryptionService.DecryptText(settings.WebhookVerifyTokenEncrypted)
                : null,
            MetaAppId = settings.MetaAppId,
            HasMetaAppSecret = !string.IsNullOrEmpty(settings.MetaAppSecretEncrypted)
        };

        // The per-store override flag only matters when a single store is selected. In the
        // all-stores scope (0) it keeps its default.
        if (storeId > 0)
            model.MetaAppId_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MetaAppId, storeId);

        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramMetaApp/Index.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(META_APP_PERMISSION)]
    public async Task<IActionResult> Index(MetaAppModel model)
    {
        // Invalid input renders the form again from the stored settings with the token hidden, so
        // the posted values are not kept.
        if (!ModelState.IsValid)
            return await Index();

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);

        settings.MetaAppId = model.MetaAppId;
        // Both saves pass false for cache clearing; the single ClearCacheAsync after them makes
        // the new values visible at once.
        await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MetaAppId, model.MetaAppId_OverrideForStore, storeId, false);

        // A blank secret keeps the stored one, so the secret never has to be sent back to the form.
        if (!string.IsNullOrWhiteSpace(model.MetaAppSecret))
        {
            // Surrounding whitespace is trimmed before encryption, so whitespace picked up by
            // pasting is not stored as part of the secret. The secret is saved with the app id's
            // override flag for the store.
            settings.MetaAppSecretEncrypted = _encryptionService.EncryptText(model.MetaAppSecret.Trim());
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MetaAppSecretEncrypted, model.MetaAppId_OverrideForStore, storeId, false);
        }

        await _settingService.ClearCacheAsync();

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.MetaApp.Saved"));

        return RedirectToAction(nameof(Index));
    }
}

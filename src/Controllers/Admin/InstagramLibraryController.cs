/*
 * Serves the admin pages and JSON endpoints for a per-store library of reusable flow buttons and
 * re-ask phrases, as two parallel sets of actions with the same shape. The full-page actions
 * (list, create, edit, delete, toggle) require the LIBRARY permission through attributes, render
 * views from the plugin's folder, and answer form posts with a success notification plus a
 * redirect. The picker and inline-create actions are guarded by CanUseEditorPickersAsync instead,
 * so a user holding any of three permissions can search, look up or add entries and get JSON back.
 * Creation goes through CreateButtonFromModelAsync or CreatePhraseFromModelAsync, and both create
 * and edit copy form fields through the shared Apply methods, so stored values are normalized the
 * same way on either path.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Models.Library;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Plugin.Misc.InstagramAutomation.Services.Library;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

/// <summary>
/// Every action lives in the admin area and needs an admin user; antiforgery tokens are checked
/// automatically on unsafe requests such as the POST actions below.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class InstagramLibraryController : BasePluginController
{
    /// <summary>
    /// These are constructor-injected and only read afterwards. The store context supplies the
    /// store scope used both to stamp new entries and to filter picker results.
    /// </summary>
    private readonly IInstagramFlowButtonService _flowButtonService;
    private readonly IInstagramFlowReaskPhraseService _reaskPhraseService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly InstagramAdminModelFactory _modelFactory;
    private readonly IPermissionService _permissionService;
    private readonly IStoreContext _storeContext;

    public InstagramLibraryController(
        IInstagramFlowButtonService flowButtonService,
        IInstagramFlowReaskPhraseService reaskPhraseService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        InstagramAdminModelFactory modelFactory,
        IPermissionService permissionService,
        IStoreContext storeContext)
    {
        _flowButtonService = flowButtonService;
        _reaskPhraseService = reaskPhraseService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _modelFactory = modelFactory;
        _permissionService = permissionService;
        _storeContext = storeContext;
    }

    /// <summary>
    /// Returns true if the user holds any one of the library, keyword or flow-template permissions;
    /// the || chain stops at the first grant, so later checks are skipped. The picker and
    /// inline-create actions call this in place of a CheckPermission attribute, which would demand
    /// the library permission alone.
    /// </summary>
    private async Task<bool> CanUseEditorPickersAsync()
    {
        return await _permissionService.AuthorizeAsync(InstagramPermissionConfigManager.LIBRARY)
            || await _permissionService.AuthorizeAsync(InstagramPermissionConfigManager.KEYWORDS)
            || await _permissionService.AuthorizeAsync(InstagramPermissionConfigManager.FLOW_TEMPLATES);
    }

    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> Index()
    {
        // Both grids start from fresh search models prepared by the factory; rows are then loaded
        // through ButtonList and PhraseList.
        var model = new LibraryIndexModel
        {
            ButtonSearch = await _modelFactory.PrepareFlowButtonSearchModelAsync(new FlowButtonSearchModel()),
            PhraseSearch = await _modelFactory.PrepareReaskPhraseSearchModelAsync(new ReaskPhraseSearchModel())
        };

        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLibrary/Index.cshtml", model);
    }

    #region Flow buttons

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> ButtonList(FlowButtonSearchModel searchModel)
    {
        // Returns grid data as JSON for the button table on the index page, not a view.
        var model = await _modelFactory.PrepareFlowButtonListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> ButtonCreate()
    {
        // Passing a null entity marks this as a new button; the edit actions make the same call
        // with the loaded entity.
        var model = await _modelFactory.PrepareFlowButtonModelAsync(new FlowButtonModel(), null);
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLibrary/ButtonCreate.cshtml", model);
    }

    /// <summary>
    /// continueEditing becomes true when the form was submitted with the button named
    /// save-continue, which sends the user to the saved button's edit page instead of the index.
    /// </summary>
    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> ButtonCreate(FlowButtonModel model, bool continueEditing)
    {
        if (!ModelState.IsValid)
        {
            // On failed validation the posted model is prepared again, keeping what the user
            // typed, and the form is shown again without saving.
            var invalidModel = await _modelFactory.PrepareFlowButtonModelAsync(model, null);
            return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLibrary/ButtonCreate.cshtml", invalidModel);
        }

        var button = await CreateButtonFromModelAsync(model);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.Created"));

        if (!continueEditing)
            return RedirectToAction("Index");

        // The redirect uses the Id that the entity returned by CreateButtonFromModelAsync holds
        // after its insert, so it opens the newly stored row.
        return RedirectToAction("ButtonEdit", new { id = button.Id });
    }

    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> ButtonEdit(int id)
    {
        var button = await _flowButtonService.GetButtonByIdAsync(id);

        // An unknown or deleted id quietly returns to the index rather than showing an error.
        if (button == null)
            return RedirectToAction("Index");

        var model = await _modelFactory.PrepareFlowButtonModelAsync(new FlowButtonModel(), button);
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLibrary/ButtonEdit.cshtml", model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> ButtonEdit(FlowButtonModel model, bool continueEditing)
    {
        // The entity is loaded before the validity check, so a post for an id that no longer
        // exists redirects even when the form is invalid. The loaded entity is also passed to the
        // factory when the form is shown again.
        var button = await _flowButtonService.GetButtonByIdAsync(model.Id);

        if (button == null)
            return RedirectToAction("Index");

        if (!ModelState.IsValid)
        {
            var invalidModel = await _modelFactory.PrepareFlowButtonModelAsync(model, button);
            return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLibrary/ButtonEdit.cshtml", invalidModel);
        }

        // Form fields are copied onto the loaded entity, and then only UpdatedOnUtc is stamped;
        // StoreId and CreatedOnUtc keep their stored values because ApplyButtonModel never touches
        // them.
        ApplyButtonModel(button, model);
        button.UpdatedOnUtc = DateTime.UtcNow;

        await _flowButtonService.UpdateButtonAsync(button);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.Updated"));

        if (!continueEditing)
            return RedirectToAction("Index");

        return RedirectToAction("ButtonEdit", new { id = button.Id });
    }

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> ButtonDelete(int id)
    {
        var button = await _flowButtonService.GetButtonByIdAsync(id);

        if (button == null)
            return RedirectToAction("Index");

        await _flowButtonService.DeleteButtonAsync(button);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.Deleted"));

        return RedirectToAction("Index");
    }

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> ButtonToggleActive(int id)
    {
        var button = await _flowButtonService.GetButtonByIdAsync(id);

        // This action is called from the grid, so a missing button gets a localized error JSON
        // reply instead of a redirect.
        if (button == null)
        {
            var notFoundMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.NotFound");
            return ErrorJson(notFoundMessage);
        }

        // Flips the flag and saves it. The reply carries the new state: a button that was active
        // comes back with active = false, so the grid can update the row without reloading.
        button.Active = !button.Active;
        button.UpdatedOnUtc = DateTime.UtcNow;
        await _flowButtonService.UpdateButtonAsync(button);

        return Json(new { success = true, active = button.Active });
    }

    [HttpPost]
    public async Task<IActionResult> ButtonsForPicker(string? search)
    {
        // There is no CheckPermission attribute here; access is decided by
        // CanUseEditorPickersAsync and refused with an access-denied JSON reply.
        if (!await CanUseEditorPickersAsync())
            return await AccessDeniedJsonAsync();

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // The active store scope is passed to the service together with the optional search text.
        var buttons = await _flowButtonService.GetAllButtonsAsync(storeId, true, search, 0, int.MaxValue);

        // Payload falls back to Label when it is empty or whitespace. Because ApplyButtonModel
        // stores a whitespace payload as null, a button saved with Label Yes and a payload of
        // spaces is offered with payload Yes. Synonyms are decoded from the stored JSON.
        var result = buttons.Select(button => new
        {
            button.Id,
            label = button.Label,
            payload = string.IsNullOrWhiteSpace(button.Payload) ? button.Label : button.Payload,
            synonyms = FlowButtonSynonyms.FromJson(button.SynonymsJson),
            note = button.Description
        });

        return Json(new { success = true, buttons = result });
    }

    [HttpPost]
    public async Task<IActionResult> ButtonByIdForPicker(int id)
    {
        if (!await CanUseEditorPickersAsync())
            return await AccessDeniedJsonAsync();

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var button = await _flowButtonService.GetButtonByIdAsync(id);

        // Rejects a button from another store unless either side is 0. With active scope 2, a
        // button of store 3 fails and a button of store 0 passes; with scope 0, every existing
        // button passes. A miss returns success = false with no message.
        if (button == null || (button.StoreId != storeId && button.StoreId != 0 && storeId != 0))
            return Json(new { success = false });

        return Json(new
        {
            success = true,
            id = button.Id,
            label = button.Label,
            payload = string.IsNullOrWhiteSpace(button.Payload) ? button.Label : button.Payload,
            synonyms = FlowButtonSynonyms.FromJson(button.SynonymsJson),
            note = button.Description
        });
    }

    [HttpPost]
    public async Task<IActionResult> CreateButtonInline(FlowButtonModel model)
    {
        if (!await CanUseEditorPickersAsync())
            return await AccessDeniedJsonAsync();

        // Validation errors are not returned field by field; the caller gets one localized generic
        // error message.
        if (!ModelState.IsValid)
        {
            var errorMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Inline.Error");
            return ErrorJson(errorMessage);
        }

        // Uses the same creation path as the full create form, so inline buttons also get the
        // active store and timestamps. Unlike the picker lookups, the reply has no note field.
        var button = await CreateButtonFromModelAsync(model);

        return Json(new
        {
            success = true,
            button.Id,
            label = button.Label,
            payload = string.IsNullOrWhiteSpace(button.Payload) ? button.Label : button.Payload,
            synonyms = FlowButtonSynonyms.FromJson(button.SynonymsJson)
        });
    }

    #endregion

    #region Reask phrases

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> PhraseList(ReaskPhraseSearchModel searchModel)
    {
        // Returns phrase grid data as JSON, parallel to ButtonList.
        var model = await _modelFactory.PrepareReaskPhraseListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> PhraseCreate()
    {
        var model = await _modelFactory.PrepareReaskPhraseModelAsync(new ReaskPhraseModel(), null);
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLibrary/PhraseCreate.cshtml", model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> PhraseCreate(ReaskPhraseModel model, bool continueEditing)
    {
        if (!ModelState.IsValid)
        {
            // An invalid post re-prepares the posted model with no entity and shows the create
            // form again.
            var invalidModel = await _modelFactory.PrepareReaskPhraseModelAsync(model, null);
            return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLibrary/PhraseCreate.cshtml", invalidModel);
        }

        var phrase = await CreatePhraseFromModelAsync(model);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Phrase.Created"));

        if (!continueEditing)
            return RedirectToAction("Index");

        return RedirectToAction("PhraseEdit", new { id = phrase.Id });
    }

    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> PhraseEdit(int id)
    {
        var phrase = await _reaskPhraseService.GetPhraseByIdAsync(id);

        if (phrase == null)
            return RedirectToAction("Index");

        var model = await _modelFactory.PrepareReaskPhraseModelAsync(new ReaskPhraseModel(), phrase);
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLibrary/PhraseEdit.cshtml", model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> PhraseEdit(ReaskPhraseModel model, bool continueEditing)
    {
        // Same order as ButtonEdit: the phrase is loaded first, so a vanished id redirects before
        // validation is considered.
        var phrase = await _reaskPhraseService.GetPhraseByIdAsync(model.Id);

        if (phrase == null)
            return RedirectToAction("Index");

        if (!ModelState.IsValid)
        {
            var invalidModel = await _modelFactory.PrepareReaskPhraseModelAsync(model, phrase);
            return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramLibrary/PhraseEdit.cshtml", invalidModel);
        }

        // Copies text, description, active flag and display order; StoreId and CreatedOnUtc stay
        // as stored.
        ApplyPhraseModel(phrase, model);
        phrase.UpdatedOnUtc = DateTime.UtcNow;

        await _reaskPhraseService.UpdatePhraseAsync(phrase);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Phrase.Updated"));

        if (!continueEditing)
            return RedirectToAction("Index");

        return RedirectToAction("PhraseEdit", new { id = phrase.Id });
    }

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> PhraseDelete(int id)
    {
        var phrase = await _reaskPhraseService.GetPhraseByIdAsync(id);

        if (phrase == null)
            return RedirectToAction("Index");

        await _reaskPhraseService.DeletePhraseAsync(phrase);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Phrase.Deleted"));

        return RedirectToAction("Index");
    }

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.LIBRARY)]
    public async Task<IActionResult> PhraseToggleActive(int id)
    {
        var phrase = await _reaskPhraseService.GetPhraseByIdAsync(id);

        // Grid-facing like ButtonToggleActive: a missing phrase gets a localized error JSON reply,
        // and a found one returns its flipped Active value.
        if (phrase == null)
        {
            var notFoundMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Phrase.NotFound");
            return ErrorJson(notFoundMessage);
        }

        phrase.Active = !phrase.Active;
        phrase.UpdatedOnUtc = DateTime.UtcNow;
        await _reaskPhraseService.UpdatePhraseAsync(phrase);

        return Json(new { success = true, active = phrase.Active });
    }

    [HttpPost]
    public async Task<IActionResult> PhrasesForPicker(string? search)
    {
        // Uses the same three-permission check as the button pickers, so an editor without library
        // access can still list phrases.
        if (!await CanUseEditorPickersAsync())
            return await AccessDeniedJsonAsync();

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var phrases = await _reaskPhraseService.GetAllPhrasesAsync(storeId, true, search, 0, int.MaxValue);

        // Phrases carry only id, text and note; there is no payload fallback or synonym list as
        // there is for buttons.
        var result = phrases.Select(phrase => new
        {
            phrase.Id,
            text = phrase.Text,
            note = phrase.Description
        });

        return Json(new { success = true, phrases = result });
    }

    [HttpPost]
    public async Task<IActionResult> PhraseByIdForPicker(int id)
    {
        if (!await CanUseEditorPickersAsync())
            return await AccessDeniedJsonAsync();

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var phrase = await _reaskPhraseService.GetPhraseByIdAsync(id);

        // Same store rule as ButtonByIdForPicker: mismatched non-zero store ids are refused, while
        // 0 on either side lets the phrase through.
        if (phrase == null || (phrase.StoreId != storeId && phrase.StoreId != 0 && storeId != 0))
            return Json(new { success = false });

        return Json(new
        {
            success = true,
            id = phrase.Id,
            text = phrase.Text,
            note = phrase.Description
        });
    }

    [HttpPost]
    public async Task<IActionResult> CreatePhraseInline(ReaskPhraseModel model)
    {
        // Guarded by the picker permission check rather than LIBRARY, so a user with only keyword
        // or flow-template permission can still add a phrase from a picker.
        if (!await CanUseEditorPickersAsync())
            return await AccessDeniedJsonAsync();

        if (!ModelState.IsValid)
        {
            var errorMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Inline.Error");
            return ErrorJson(errorMessage);
        }

        var phrase = await CreatePhraseFromModelAsync(model);

        // Replies with only the new id and the trimmed text.
        return Json(new
        {
            success = true,
            phrase.Id,
            text = phrase.Text
        });
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Stamps the new entity with the active store scope and a single UtcNow value for both
    /// timestamps, so CreatedOnUtc equals UpdatedOnUtc on a fresh row. It then applies the form and
    /// inserts. Callers read Id from the returned entity for their redirects and JSON replies.
    /// </summary>
    private async Task<InstagramFlowButton> CreateButtonFromModelAsync(FlowButtonModel model)
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var now = DateTime.UtcNow;

        var button = new InstagramFlowButton
        {
            StoreId = storeId,
            CreatedOnUtc = now,
            UpdatedOnUtc = now
        };

        ApplyButtonModel(button, model);
        await _flowButtonService.InsertButtonAsync(button);
        return button;
    }

    /// <summary>
    /// Shared by create and edit. Label is trimmed but stays null when the model's Label is null. A
    /// blank or whitespace-only Payload becomes null, which is what makes the pickers fall back to
    /// Label. Description is stored as given, untrimmed. Synonyms are serialized into SynonymsJson
    /// by FlowButtonSynonyms.ToJson.
    /// </summary>
    private static void ApplyButtonModel(InstagramFlowButton button, FlowButtonModel model)
    {
        button.Label = model.Label?.Trim();
        button.Payload = string.IsNullOrWhiteSpace(model.Payload) ? null : model.Payload.Trim();
        button.SynonymsJson = FlowButtonSynonyms.ToJson(model.Synonyms);
        button.Description = model.Description;
        button.Active = model.Active;
        button.DisplayOrder = model.DisplayOrder;
    }

    /// <summary>
    /// Follows the same steps as CreateButtonFromModelAsync, for phrases: store scope and one
    /// shared timestamp, then apply, insert and return.
    /// </summary>
    private async Task<InstagramFlowReaskPhrase> CreatePhraseFromModelAsync(ReaskPhraseModel model)
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var now = DateTime.UtcNow;

        var phrase = new InstagramFlowReaskPhrase
        {
            StoreId = storeId,
            CreatedOnUtc = now,
            UpdatedOnUtc = now
        };

        ApplyPhraseModel(phrase, model);
        await _reaskPhraseService.InsertPhraseAsync(phrase);
        return phrase;
    }

    /// <summary>
    /// Text is trimmed, and a null Text stays null. Unlike Payload there is no blank-to-null step,
    /// so whitespace-only text would be stored as an empty string.
    /// </summary>
    private static void ApplyPhraseModel(InstagramFlowReaskPhrase phrase, ReaskPhraseModel model)
    {
        phrase.Text = model.Text?.Trim();
        phrase.Description = model.Description;
        phrase.Active = model.Active;
        phrase.DisplayOrder = model.DisplayOrder;
    }

    #endregion
}

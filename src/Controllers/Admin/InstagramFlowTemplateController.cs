/*
 * Manages flow templates in the admin area: listing, create, edit, delete, an active toggle, and a
 * JSON lookup of one template's flow. Create and Edit follow the same sequence. First the flow
 * dirty map is built into ViewData from the submitted JSON. Then, if validation fails, the form is
 * redisplayed through the model factory; otherwise the form fields are copied onto the entity, the
 * entity is saved, a localized notice is flashed and the action redirects. New templates are
 * stamped with the active store scope, and each edit or toggle refreshes UpdatedOnUtc. Not-found
 * cases redirect from page actions and return ErrorJson from the script-called ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Models.FlowTemplate;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class InstagramFlowTemplateController : BasePluginController
{
    #region Fields

    private readonly IFlowDefinitionParser _flowParser;
    private readonly IFlowTemplateService _flowTemplateService;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly InstagramAdminModelFactory _modelFactory;
    private readonly IStoreContext _storeContext;

    #endregion

    #region Ctor

    public InstagramFlowTemplateController(
        IFlowDefinitionParser flowParser,
        IFlowTemplateService flowTemplateService,
        ILocalizationService localizationService,
        INotificationService notificationService,
        InstagramAdminModelFactory modelFactory,
        IStoreContext storeContext)
    {
        _flowParser = flowParser;
        _flowTemplateService = flowTemplateService;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _modelFactory = modelFactory;
        _storeContext = storeContext;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Builds the factory's dirty map for the given flow JSON, scoped to the active store-scope
    /// configuration, and stores it in ViewData under "FlowDirtyMap" for the Create and Edit views.
    /// </summary>
    private async Task SetFlowDirtyMapAsync(string flowJson)
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        ViewData["FlowDirtyMap"] = await _modelFactory.BuildFlowDirtyMapAsync(flowJson, storeId);
    }

    #endregion

    #region List

    [CheckPermission(InstagramPermissionConfigManager.FLOW_TEMPLATES)]
    public async Task<IActionResult> List()
    {
        var searchModel = await _modelFactory.PrepareFlowTemplateSearchModelAsync(new FlowTemplateSearchModel());
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramFlowTemplate/List.cshtml", searchModel);
    }

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.FLOW_TEMPLATES)]
    public async Task<IActionResult> List(FlowTemplateSearchModel searchModel)
    {
        var model = await _modelFactory.PrepareFlowTemplateListModelAsync(searchModel);
        return Json(model);
    }

    #endregion

    #region Create

    [CheckPermission(InstagramPermissionConfigManager.FLOW_TEMPLATES)]
    public async Task<IActionResult> Create()
    {
        // A null template tells the factory there is no existing entity, so it prepares an empty
        // form for a new template.
        var model = await _modelFactory.PrepareFlowTemplateModelAsync(new FlowTemplateModel(), null);
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramFlowTemplate/Create.cshtml", model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(InstagramPermissionConfigManager.FLOW_TEMPLATES)]
    public async Task<IActionResult> Create(FlowTemplateModel model, bool continueEditing)
    {
        // This runs before the validity check because the invalid path redisplays the view, and
        // that view needs the map for the JSON the admin just submitted.
        await SetFlowDirtyMapAsync(model.FlowJson);
        if (!ModelState.IsValid)
        {
            // The posted model goes back through the factory with no template, so whatever the
            // factory fills in is rebuilt for the redisplayed form.
            model = await _modelFactory.PrepareFlowTemplateModelAsync(model, null);
            return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramFlowTemplate/Create.cshtml", model);
        }

        // The store is fixed when the template is created; Edit never changes StoreId afterwards.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // One timestamp is reused, so CreatedOnUtc and UpdatedOnUtc are equal on a new record.
        var now = DateTime.UtcNow;
        var template = new InstagramFlowTemplate
        {
            Name = model.Name,
            Description = model.Description,
            FlowJson = model.FlowJson,
            ResponseModeId = model.ResponseModeId,
            BusinessCategoryId = model.BusinessCategoryId,
            Active = model.Active,
            StoreId = storeId,
            CreatedOnUtc = now,
            UpdatedOnUtc = now
        };

        // The insert must happen first because the continue-editing redirect below reads the Id it
        // assigns.
        await _flowTemplateService.InsertTemplateAsync(template);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.FlowTemplate.Created"));

        // Per the ParameterBasedOnFormName attribute, continueEditing is true when the submitted
        // form carries the save-continue button.
        return continueEditing
            ? RedirectToAction(nameof(Edit), new { id = template.Id })
            : RedirectToAction(nameof(List));
    }

    #endregion

    #region Edit

    [CheckPermission(InstagramPermissionConfigManager.FLOW_TEMPLATES)]
    public async Task<IActionResult> Edit(int id)
    {
        var template = await _flowTemplateService.GetTemplateByIdAsync(id);
        if (template == null)
            return RedirectToAction(nameof(List));

        // Unlike Create, the stored entity is passed, so the factory can fill the empty model from
        // the saved template.
        var model = await _modelFactory.PrepareFlowTemplateModelAsync(new FlowTemplateModel(), template);
        // On first load the map comes from the saved JSON; on save it comes from the posted JSON
        // instead.
        await SetFlowDirtyMapAsync(template.FlowJson);
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramFlowTemplate/Edit.cshtml", model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [CheckPermission(InstagramPermissionConfigManager.FLOW_TEMPLATES)]
    public async Task<IActionResult> Edit(FlowTemplateModel model, bool continueEditing)
    {
        // The entity is looked up by the posted Id, and a missing one redirects before any map or
        // validation work.
        var template = await _flowTemplateService.GetTemplateByIdAsync(model.Id);
        if (template == null)
            return RedirectToAction(nameof(List));

        await SetFlowDirtyMapAsync(model.FlowJson);
        if (!ModelState.IsValid)
        {
            model = await _modelFactory.PrepareFlowTemplateModelAsync(model, template);
            return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramFlowTemplate/Edit.cshtml", model);
        }

        // Only these six form fields and the timestamp are copied, so Id, StoreId and CreatedOnUtc
        // keep their stored values.
        template.Name = model.Name;
        template.Description = model.Description;
        template.FlowJson = model.FlowJson;
        template.ResponseModeId = model.ResponseModeId;
        template.BusinessCategoryId = model.BusinessCategoryId;
        template.Active = model.Active;
        template.UpdatedOnUtc = DateTime.UtcNow;

        await _flowTemplateService.UpdateTemplateAsync(template);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.FlowTemplate.Updated"));

        return continueEditing
            ? RedirectToAction(nameof(Edit), new { id = template.Id })
            : RedirectToAction(nameof(List));
    }

    #endregion

    #region Delete & Toggle

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.FLOW_TEMPLATES)]
    public async Task<IActionResult> Delete(int id)
    {
        var template = await _flowTemplateService.GetTemplateByIdAsync(id);
        // A missing template redirects to the list without any notice.
        if (template == null)
            return RedirectToAction(nameof(List));

        await _flowTemplateService.DeleteTemplateAsync(template);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.FlowTemplate.Deleted"));

        return RedirectToAction(nameof(List));
    }

    /// <summary>
    /// Answers with JSON so a script can call it: ErrorJson for an unknown id, otherwise success
    /// plus the new Active value.
    /// </summary>
    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.FLOW_TEMPLATES)]
    public async Task<IActionResult> ToggleActive(int id)
    {
        var template = await _flowTemplateService.GetTemplateByIdAsync(id);
        if (template == null)
        {
            var errorMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.FlowTemplate.NotFound");
            return ErrorJson(errorMessage);
        }

        // This flips the stored flag, not a value sent by the client, so two calls in a row
        // restore the original state.
        template.Active = !template.Active;
        template.UpdatedOnUtc = DateTime.UtcNow;
        await _flowTemplateService.UpdateTemplateAsync(template);

        return Json(new { success = true, active = template.Active });
    }

    /// <summary>
    /// This is guarded by the keywords permission rather than the flow templates one, so it serves
    /// callers that hold keyword rights.
    /// </summary>
    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> GetFlowJson(int id, int responseModeId)
    {
        var template = await _flowTemplateService.GetTemplateByIdAsync(id);
        if (template == null)
        {
            var errorMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.FlowTemplate.NotFound");
            return ErrorJson(errorMessage);
        }

        // Rejects a template whose stored mode differs from the requested one. For example, a
        // template saved with ResponseModeId 2 and requested with responseModeId 1 gets the mode
        // mismatch error.
        if (template.ResponseModeId != responseModeId)
        {
            var errorMessage = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.ModeMismatch");
            return ErrorJson(errorMessage);
        }

        string? firstQuestionText = null;
        string? firstQuestionImage = null;
        // The opening question is only taken for PublicAndDm; in every other mode both fields are sent
        // as null.
        if (template.ResponseModeId == (int)ResponseMode.PublicAndDm)
        {
            // Parses the stored JSON and takes its start step; when no step is found, the
            // null-conditional reads leave both fields null.
            var doc = _flowParser.Parse(template.FlowJson);
            var first = _flowParser.GetStartStep(doc);
            firstQuestionText = first?.Text;
            firstQuestionImage = first?.ResourceUrl;
        }

        // The flow JSON is returned exactly as stored, next to the mode and the opening question
        // fields.
        return Json(new
        {
            success = true,
            responseMode = template.ResponseModeId,
            flowJson = template.FlowJson,
            firstQuestionText,
            firstQuestionImage
        });
    }

    #endregion
}

/*
 * Serves the admin pages and AJAX endpoints for keyword triggers, the rules that make the plugin
 * answer matching comments with a public reply, a DM or a guided DM flow. Form posts pass through
 * NormalizeResponseFields and ResolveTriggerSet before an InstagramKeyword entity is built and
 * saved through the keyword service. Creation paths (Create, Duplicate, CreateExample) first ask
 * the license service whether creation is locked for the active store scope. The JSON endpoints
 * give the editor a trigger tester, flow templates ("recipes"), template saving and a media
 * picker. The store scope is read from the store context in each action rather than kept on the
 * controller.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Licensing;
using Nop.Plugin.Misc.InstagramAutomation.Models.Keyword;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Plugin.Misc.InstagramAutomation.Services.Graph;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System.Text.Json;

namespace Nop.Plugin.Misc.InstagramAutomation.Controllers.Admin;

/// <summary>
/// Every action is admin-only and also requires the KEYWORDS permission. Antiforgery tokens are
/// validated for all unsafe HTTP methods, which covers the AJAX POST endpoints below.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class InstagramKeywordController : BasePluginController
{
    /// <summary>
    /// Services injected by the container; the controller keeps no other state, and only the flow
    /// dirty map is handed to views through ViewData.
    /// </summary>
    private readonly IFlowDefinitionParser _flowParser;
    private readonly IFlowTemplateService _flowTemplateService;
    private readonly IInstagramAccountService _accountService;
    private readonly IInstagramKeywordService _keywordService;
    private readonly IInstagramTokenService _tokenService;
    private readonly ILocalizationService _localizationService;
    private readonly ILogger _logger;
    private readonly IInstagramAutomationLicenseService _licenseService;
    private readonly IMetaGraphService _metaGraphService;
    private readonly INotificationService _notificationService;
    private readonly InstagramAdminModelFactory _modelFactory;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;

    public InstagramKeywordController(IFlowDefinitionParser flowParser,
        IFlowTemplateService flowTemplateService,
        IInstagramAccountService accountService,
        IInstagramKeywordService keywordService,
        IInstagramTokenService tokenService,
        ILocalizationService localizationService,
        ILogger logger,
        IInstagramAutomationLicenseService licenseService,
        IMetaGraphService metaGraphService,
        INotificationService notificationService,
        InstagramAdminModelFactory modelFactory,
        ISettingService settingService,
        IStoreContext storeContext,
        IWorkContext workContext)
    {
        _flowParser = flowParser;
        _flowTemplateService = flowTemplateService;
        _accountService = accountService;
        _keywordService = keywordService;
        _tokenService = tokenService;
        _localizationService = localizationService;
        _logger = logger;
        _licenseService = licenseService;
        _metaGraphService = metaGraphService;
        _notificationService = notificationService;
        _modelFactory = modelFactory;
        _settingService = settingService;
        _storeContext = storeContext;
        _workContext = workContext;
    }

    #region Utilities

    /// <summary>
    /// Turns a textarea into a JSON array of its trimmed, non-empty lines, keeping order and
    /// duplicates. For example "Hi\r\n\r\n Thanks " gives ["Hi","Thanks"]. Null, blank or all-empty
    /// input gives null rather than "[]", so the column stays empty when there are no replies.
    /// </summary>
    private static string LinesToJsonArray(string lines)
    {
        if (string.IsNullOrWhiteSpace(lines))
            return null;

        var items = lines
            .Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Trim('\r', ' '))
            .Where(line => !string.IsNullOrEmpty(line))
            .ToList();

        return items.Count > 0 ? JsonSerializer.Serialize(items) : null;
    }

    /// <summary>
    /// Splits the trigger-variants textarea into distinct, trimmed, non-empty lines (case-insensitive dedupe).
    /// </summary>
    private static List<string> SplitDistinctLines(string lines)
    {
        var distinct = new List<string>();
        // Null input is treated as empty, so the result is an empty list, never null.
        foreach (var raw in (lines ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            var trimmed = raw.Trim('\r', ' ');
            if (trimmed.Length == 0)
                continue;
            // The linear scan keeps the first spelling seen, so "Info\nINFO\ninfo" gives ["Info"].
            // The cost is quadratic, which is acceptable for short textarea input.
            if (!distinct.Any(existing => string.Equals(existing, trimmed, StringComparison.OrdinalIgnoreCase)))
                distinct.Add(trimmed);
        }

        return distinct;
    }

    /// <summary>
    /// Resolves the persisted trigger set: the first non-empty line is the display keyword, and the
    /// full list is serialized to JSON only when it really holds several variants.
    /// </summary>
    private static (string Keyword, string Variants) ResolveTriggerSet(KeywordModel model)
    {
        // Example: variants "Price\r\nprice\r\nCost" gives ["Price","Cost"], which yields
        // ("Price", "[\"Price\",\"Cost\"]"). A single line "Price" yields ("Price", null).
        var distinct = SplitDistinctLines(model.KeywordVariants);
        // With no variant lines, the Keyword field is used as entered (trimmed, possibly null),
        // and no variants JSON is stored.
        if (distinct.Count == 0)
            return (model.Keyword?.Trim(), null);

        var display = distinct[0];
        return (display, distinct.Count > 1 ? JsonSerializer.Serialize(distinct) : null);
    }

    private static string HttpsOrNull(string url)
    {
        return !string.IsNullOrWhiteSpace(url) && url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? url
            : null;
    }

    /// <summary>
    /// The flow editor view reads ViewData["FlowDirtyMap"]. This must run before any View result
    /// that shows the flow editor is returned, including the invalid-model reload paths.
    /// </summary>
    private async Task SetFlowDirtyMapAsync(string flowJson)
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        ViewData["FlowDirtyMap"] = await _modelFactory.BuildFlowDirtyMapAsync(flowJson, storeId);
    }

    /// <summary>
    /// Returns true, after queuing an error notification, when the license forbids new keywords for
    /// this store scope. Callers then redirect to List instead of creating anything. The localized
    /// message is formatted with 1 as its only argument.
    /// </summary>
    private async Task<bool> NotifyIfKeywordCreationLockedAsync(int storeId)
    {
        if (!await _licenseService.IsKeywordCreationLockedAsync(storeId))
            return false;

        _notificationService.ErrorNotification(string.Format(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.License.Trial.KeywordLimit"),
            1));
        return true;
    }

    private static void NormalizeResponseFields(KeywordModel model)
    {
        // Clears the fields the chosen response mode does not use, so a saved keyword never
        // carries leftovers from another mode. PublicAndDm keeps text and resource URL but drops
        // the flow. GuidedFlow keeps the flow and resource URL but drops the text. An id outside
        // these three cases leaves the model untouched.
        switch ((ResponseMode)model.ResponseModeId)
        {
            case ResponseMode.PublicOnly:
                model.DmText = null;
                model.ResourceUrl = null;
                model.DmFlowJson = null;
                break;
            case ResponseMode.PublicAndDm:
                model.DmFlowJson = null;
                break;
            case ResponseMode.GuidedFlow:
                model.DmText = null;
                break;
        }
    }

    #endregion

    #region Methods

    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> List()
    {
        // The GET renders the grid page with an empty search model; the grid then loads its rows
        // through the POST overload below.
        var model = await _modelFactory.PrepareKeywordSearchModelAsync(new KeywordSearchModel());
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramKeyword/List.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> List(KeywordSearchModel searchModel)
    {
        // Returns the page of rows as JSON for the data table rather than a view.
        var model = await _modelFactory.PrepareKeywordListModelAsync(searchModel);
        return Json(model);
    }

    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> Create()
    {
        // Checked before showing the form so a locked store never sees an editor it cannot save.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        if (await NotifyIfKeywordCreationLockedAsync(storeId))
            return RedirectToAction("List");

        var model = await _modelFactory.PrepareKeywordModelAsync(new KeywordModel(), null);
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramKeyword/Create.cshtml", model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [ValidateAntiForgeryToken]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> Create(KeywordModel model, bool continueEditing)
    {
        // Normalizing comes first so both the reloaded form and the dirty map reflect only the
        // fields of the selected mode.
        NormalizeResponseFields(model);
        await SetFlowDirtyMapAsync(model.DmFlowJson);

        if (!ModelState.IsValid)
        {
            // On validation errors the posted model is re-prepared so its lists and options are
            // filled again, keeping the admin's input.
            var reloaded = await _modelFactory.PrepareKeywordModelAsync(model, null);
            return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramKeyword/Create.cshtml", reloaded);
        }

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // The lock is checked again on submit, since the GET check does not cover a post made
        // without it or a limit reached in the meantime.
        if (await NotifyIfKeywordCreationLockedAsync(storeId))
            return RedirectToAction("List");

        var (triggerKeyword, triggerVariants) = ResolveTriggerSet(model);
        // Platform is always Instagram here. An account id of 0 or less is stored as null, which
        // leaves the keyword without an owning account.
        var keyword = new InstagramKeyword
        {
            StoreId = storeId,
            Keyword = triggerKeyword,
            KeywordVariants = triggerVariants,
            MatchModeId = model.MatchModeId,
            NormalizeAccents = model.NormalizeAccents,
            PlatformId = (int)SocialPlatform.Instagram,
            SocialAccountId = model.SocialAccountId > 0 ? model.SocialAccountId : null,
            PostId = model.PostId,
            PublicReplyVariantsJson = LinesToJsonArray(model.PublicReplyVariants),
            DmText = model.DmText,
            ResourceUrl = model.ResourceUrl,
            DmFlowJson = model.DmFlowJson,
            AutoApprove = model.AutoApprove,
            Active = model.Active,
            DisplayOrder = model.DisplayOrder
        };
        await _keywordService.InsertKeywordAsync(keyword);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Created"));

        // "save-continue" in the form maps to continueEditing, which reopens the new record by its
        // freshly assigned Id.
        return continueEditing
            ? RedirectToAction("Edit", new { id = keyword.Id })
            : RedirectToAction("List");
    }

    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> Edit(int id)
    {
        var keyword = await _keywordService.GetKeywordByIdAsync(id);
        if (keyword == null)
            return RedirectToAction("List");

        var model = await _modelFactory.PrepareKeywordModelAsync(new KeywordModel(), keyword);
        await SetFlowDirtyMapAsync(keyword.DmFlowJson);
        return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramKeyword/Edit.cshtml", model);
    }

    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    [ValidateAntiForgeryToken]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> Edit(KeywordModel model, bool continueEditing)
    {
        // The entity is loaded before anything else; an unknown id returns to the list without a
        // message.
        var keyword = await _keywordService.GetKeywordByIdAsync(model.Id);
        if (keyword == null)
            return RedirectToAction("List");

        NormalizeResponseFields(model);
        await SetFlowDirtyMapAsync(model.DmFlowJson);

        if (!ModelState.IsValid)
        {
            // Unlike Create, the reload passes the stored entity so the factory can fill values
            // that come from the saved record.
            var reloaded = await _modelFactory.PrepareKeywordModelAsync(model, keyword);
            return View("~/Plugins/Misc.InstagramAutomation/Areas/Admin/Views/InstagramKeyword/Edit.cshtml", reloaded);
        }

        var (triggerKeyword, triggerVariants) = ResolveTriggerSet(model);
        keyword.Keyword = triggerKeyword;
        keyword.KeywordVariants = triggerVariants;

        // Saving through the editor turns a generated example into an ordinary keyword.
        keyword.IsExample = false;
        keyword.MatchModeId = model.MatchModeId;
        keyword.NormalizeAccents = model.NormalizeAccents;
        keyword.PlatformId = (int)SocialPlatform.Instagram;
        // Same rule as Create: an account id of 0 or less becomes null.
        keyword.SocialAccountId = model.SocialAccountId > 0 ? model.SocialAccountId : null;
        keyword.PostId = model.PostId;
        keyword.PublicReplyVariantsJson = LinesToJsonArray(model.PublicReplyVariants);
        keyword.DmText = model.DmText;
        keyword.ResourceUrl = model.ResourceUrl;
        keyword.DmFlowJson = model.DmFlowJson;
        keyword.AutoApprove = model.AutoApprove;
        keyword.Active = model.Active;
        keyword.DisplayOrder = model.DisplayOrder;

        await _keywordService.UpdateKeywordAsync(keyword);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Updated"));

        return continueEditing
            ? RedirectToAction("Edit", new { id = keyword.Id })
            : RedirectToAction("List");
    }

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> Delete(int id)
    {
        // An unknown id is ignored silently and simply returns to the list.
        var keyword = await _keywordService.GetKeywordByIdAsync(id);
        if (keyword == null)
            return RedirectToAction("List");

        await _keywordService.DeleteKeywordAsync(keyword);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Deleted"));

        return RedirectToAction("List");
    }

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> Duplicate(int id)
    {
        var keyword = await _keywordService.GetKeywordByIdAsync(id);
        if (keyword == null)
            return RedirectToAction("List");

        // Duplicating counts as creating, so it is subject to the same license lock.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        if (await NotifyIfKeywordCreationLockedAsync(storeId))
            return RedirectToAction("List");

        // The display keyword is renamed with the localized copy suffix and cut to 400 characters.
        // The variants JSON is copied unchanged.
        var copyName = string.Format(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Duplicate.CopySuffix"),
            keyword.Keyword);
        if (copyName.Length > 400)
            copyName = copyName.Substring(0, 400);

        // The copy starts inactive and reopens in the editor; all other settings, including store,
        // account and flow, are copied from the source.
        var copy = new InstagramKeyword
        {
            StoreId = keyword.StoreId,
            Keyword = copyName,
            KeywordVariants = keyword.KeywordVariants,
            MatchModeId = keyword.MatchModeId,
            NormalizeAccents = keyword.NormalizeAccents,
            PlatformId = keyword.PlatformId,
            SocialAccountId = keyword.SocialAccountId,
            PostId = keyword.PostId,
            PublicReplyVariantsJson = keyword.PublicReplyVariantsJson,
            DmText = keyword.DmText,
            ResourceUrl = keyword.ResourceUrl,
            DmFlowJson = keyword.DmFlowJson,
            AutoApprove = keyword.AutoApprove,
            Active = false,
            DisplayOrder = keyword.DisplayOrder
        };

        await _keywordService.InsertKeywordAsync(copy);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Duplicated"));

        return RedirectToAction("Edit", new { id = copy.Id });
    }

    /// <summary>
    /// Answers the trigger tester: does a sample message match the keyword trigger set,
    /// and why not when it doesn't?
    /// </summary>
    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> TestTrigger(string keyword, string keywordVariants, int matchModeId, bool normalizeAccents, string sampleText)
    {
        // A throwaway model lets the tester use the same trigger resolution as saving, so it
        // judges exactly what would be stored. Nothing is persisted.
        var (triggerKeyword, triggerVariants) = ResolveTriggerSet(new KeywordModel
        {
            Keyword = keyword,
            KeywordVariants = keywordVariants
        });

        return Json(await BuildTriggerTestResultAsync(triggerKeyword, triggerVariants, matchModeId, normalizeAccents, sampleText));
    }

    /// <summary>
    /// Builds the tester's JSON answer. Missing input gives Ok=false with a message; otherwise
    /// Ok=true with matched, a message and, on a miss, an optional hint. The match itself is
    /// decided by the keyword service on unsaved probe entities.
    /// </summary>
    private async Task<object> BuildTriggerTestResultAsync(string keywordText, string variantsJson, int matchModeId, bool normalizeAccents, string sampleText)
    {
        if (string.IsNullOrWhiteSpace(keywordText))
            return new { Ok = false, message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.MissingKeyword") };

        if (string.IsNullOrWhiteSpace(sampleText))
            return new { Ok = false, message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.MissingSample") };

        // An unknown mode id is treated as Contains, and the message then names Contains as the
        // mode used.
        if (!Enum.IsDefined(typeof(MatchMode), matchModeId))
            matchModeId = (int)MatchMode.Contains;

        // The sample is cut to 1000 characters before matching.
        if (sampleText.Length > 1000)
            sampleText = sampleText.Substring(0, 1000);

        // Builds a fresh unsaved probe each time, so alternative mode or accent settings can be
        // tried without touching the admin's choice.
        InstagramKeyword Probe(int modeId, bool accents) => new()
        {
            Keyword = keywordText,
            KeywordVariants = variantsJson,
            MatchModeId = modeId,
            NormalizeAccents = accents
        };
        bool Matches(InstagramKeyword probe) => _keywordService.FindMatchingVariant(probe, sampleText) != null;

        var mode = (MatchMode)matchModeId;
        var modeName = await _localizationService.GetLocalizedEnumAsync(mode);

        var matchedVariant = _keywordService.FindMatchingVariant(Probe(matchModeId, normalizeAccents), sampleText);
        if (matchedVariant != null)
        {
            // The "matched variant" wording is used only when the trigger set resolves to more
            // than one variant.
            var multiVariant = _keywordService.GetTriggerVariants(Probe(matchModeId, normalizeAccents)).Count > 1;
            var resourceKey = multiVariant ? "Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Matched.Variant" : "Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Matched";

            return new { Ok = true, matched = true, message = string.Format(await _localizationService.GetResourceAsync(resourceKey), matchedVariant, modeName) };
        }

        var variantCount = _keywordService.GetTriggerVariants(Probe(matchModeId, normalizeAccents)).Count;
        string message;
        // With several variants the miss message gives the variant count. With a single trigger it
        // uses a mode-specific message that quotes the trimmed keyword; any mode other than Word
        // or Exact uses the Contains wording.
        if (variantCount > 1)
        {
            message = string.Format(
                await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.NoMatch.Variants"),
                variantCount, modeName);
        }
        else
        {
            var noMatchKey = mode switch
            {
                MatchMode.Word => "Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.NoMatch.Word",
                MatchMode.Exact => "Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.NoMatch.Exact",
                _ => "Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.NoMatch.Contains"
            };

            message = string.Format(await _localizationService.GetResourceAsync(noMatchKey), modeName, keywordText.Trim());
        }

        // One upgrade hint at most — whichever setting would have made this exact sample match.
        string hint = null;
        // Only one hint is returned, and enabling accent normalization is tried first. For
        // example, with Exact mode and accents off, if the accent-normalizing probe matches, the
        // accents hint is returned and the Contains probe never runs. The Contains hint is offered
        // only when the current mode is not already Contains.
        if (!normalizeAccents && Matches(Probe(matchModeId, accents: true)))
        {
            hint = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Hint.Accents");
        }
        else if (mode != MatchMode.Contains && Matches(Probe((int)MatchMode.Contains, normalizeAccents)))
        {
            var containsName = await _localizationService.GetLocalizedEnumAsync(MatchMode.Contains);
            hint = string.Format(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Hint.Contains"), containsName);
        }

        return new { Ok = true, matched = false, message, hint };
    }

    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> SaveFlowAsTemplate(string name, string flowJson, int responseModeId, string dmText, string resourceUrl)
    {
        // A blank name is rejected before the mode is looked at.
        if (string.IsNullOrWhiteSpace(name))
            return ErrorJson(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Flow.SaveTemplate.Invalid"));

        // For PublicAndDm the template is built here as one terminal step "s1" from the DM text
        // and optional resource URL. Any flowJson the client sent is replaced.
        if (responseModeId == (int)ResponseMode.PublicAndDm)
        {
            if (string.IsNullOrWhiteSpace(dmText))
                return ErrorJson(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Flow.SaveTemplate.DmRequired"));

            flowJson = _flowParser.Serialize(new FlowDefinition
            {
                StartStepKey = "s1",
                Steps = new List<FlowStep>
                {
                    new FlowStep
                    {
                        Key = "s1",
                        Text = dmText.Trim(),
                        ResourceUrl = string.IsNullOrWhiteSpace(resourceUrl) ? null : resourceUrl.Trim(),
                        IsTerminal = true
                    }
                }
            });
        }
        else if (responseModeId != (int)ResponseMode.GuidedFlow || string.IsNullOrWhiteSpace(flowJson))
        {
            return ErrorJson(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Flow.SaveTemplate.Invalid"));
        }

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var now = DateTime.UtcNow;

        // Templates saved from the editor belong to the active store scope, are active at once,
        // use category 0 and get identical created and updated times.
        await _flowTemplateService.InsertTemplateAsync(new InstagramFlowTemplate
        {
            Name = name,
            FlowJson = flowJson,
            ResponseModeId = responseModeId,
            BusinessCategoryId = 0,
            Active = true,
            StoreId = storeId,
            CreatedOnUtc = now,
            UpdatedOnUtc = now
        });

        return Json(new { Ok = true });
    }

    /// <summary>
    /// Lists the active DM flow templates (store-managed and seeded templates) matching the
    /// keyword's response mode, as `{id, name, description, categoryId, deletable, stepCount, previews, moreCount}` rows
    /// for the wizard's "Browse recipes" strip. Only the seeded deck matching the admin's working language is listed.
    /// </summary>
    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> Recipes(int responseModeId)
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        var templates = await _flowTemplateService.GetActiveTemplatesAsync(storeId);
        var workingLanguage = await _workContext.GetWorkingLanguageAsync();
        // Every language that is not Spanish gets the English seeded deck.
        var adminIsSpanish = IsSpanish(workingLanguage);

        // Filtering is by exact response mode first, so PublicAndDm recipes never appear for
        // GuidedFlow keywords and the reverse.
        var recipes = templates
            .Where(template => template.ResponseModeId == responseModeId)
            // Keep only the seeded deck that matches the admin's working language; always keep store-managed templates.
            .Where(template => adminIsSpanish
                ? !InstagramAutomationDefaults.SeededTemplateNamesEnglish.Contains(template.Name)
                : !InstagramAutomationDefaults.SeededTemplateNamesSpanish.Contains(template.Name))
            .Select(template =>
            {
                // A flow that cannot be parsed, or has no steps, is shown with zero steps and no
                // previews instead of failing the list.
                var steps = _flowParser.Parse(template.FlowJson)?.Steps ?? new List<FlowStep>();
                // Previews are the first three steps that have text, each cut to 160 characters.
                var previews = steps
                    .Where(step => !string.IsNullOrWhiteSpace(step.Text))
                    .Take(3)
                    .Select(step => step.Text.Length > 160 ? step.Text.Substring(0, 160) : step.Text)
                    .ToList();

                // Seeded templates of either language are marked not deletable; every other
                // template is deletable.
                var seeded = InstagramAutomationDefaults.SeededTemplateNamesEnglish.Contains(template.Name)
                    || InstagramAutomationDefaults.SeededTemplateNamesSpanish.Contains(template.Name);
                var textStepCount = steps.Count(step => !string.IsNullOrWhiteSpace(step.Text));
                // moreCount counts text steps beyond the previews. For example, 5 steps of which 4
                // have text give stepCount 5, three previews and moreCount 1.
                return new
                {
                    id = template.Id,
                    name = template.Name,
                    description = template.Description ?? string.Empty,
                    categoryId = template.BusinessCategoryId,
                    deletable = !seeded,
                    stepCount = steps.Count,
                    previews,
                    moreCount = Math.Max(0, textStepCount - previews.Count)
                };
            })
            .ToList();

        return Json(new { Ok = true, recipes });
    }

    /// <summary>
    /// Creates an inactive example keyword so a fresh installation has something concrete to edit.
    /// It never bakes a specific account or post ID: the admin picks the owning account and may
    /// type an optional post ID. When the lead-magnet template is available, the example uses its
    /// guided DM flow; otherwise it carries a single sample public reply.
    /// </summary>
    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> CreateExample(int socialAccountId, string postId)
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // The example counts against the license limit like any other keyword.
        if (await NotifyIfKeywordCreationLockedAsync(storeId))
            return RedirectToAction("List");

        var account = await _accountService.GetAccountByIdAsync(socialAccountId);
        // The account must exist and belong to the active store. An account with StoreId 0, or the
        // all-stores scope (0), passes. For example, account store 2 under active store 1 is
        // rejected, while account store 0 under store 1 is accepted.
        if (account == null || (account.StoreId != storeId && account.StoreId != 0 && storeId != 0))
        {
            _notificationService.ErrorNotification(
                await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Example.Failed"));
            return RedirectToAction("List");
        }

        var language = await _workContext.GetWorkingLanguageAsync();
        var languageId = language.Id;

        // The lead-magnet flow in the admin's language is tried first, then the other one.
        var flowJson = await ResolveLeadMagnetFlowJsonAsync(storeId, language);

        // Example triggers come from a localized multi-line resource in the admin's language,
        // de-duplicated like the editor's variants.
        var variants = SplitDistinctLines(await _localizationService.GetResourceAsync(
            "Plugins.Misc.InstagramAutomation.Keyword.Example.Variants", languageId, defaultValue: ""));
        // If that resource yields no lines, the single-trigger resource is used, so variants has
        // at least one entry for variants[0] below.
        if (variants.Count == 0)
            variants.Add(await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Example.Trigger", languageId, defaultValue: ""));

        // With a lead-magnet flow the example gets two public replies; without one it gets a
        // single sample reply.
        var publicReplies = flowJson != null
            ? new[]
            {
                await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Example.PublicReply1", languageId, defaultValue: ""),
                await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Example.PublicReply2", languageId, defaultValue: "")
            }
            : new[]
            {
                await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Wizard.Sample.Reply", languageId, defaultValue: "")
            };

        // Variants JSON is stored only for more than one trigger, matching ResolveTriggerSet. The
        // example is inactive, uses Contains with accent normalization and is flagged IsExample
        // until first saved in the editor.
        var example = new InstagramKeyword
        {
            StoreId = storeId,
            Keyword = variants[0],
            KeywordVariants = variants.Count > 1 ? JsonSerializer.Serialize(variants) : null,
            MatchModeId = (int)MatchMode.Contains,
            NormalizeAccents = true,
            PlatformId = (int)SocialPlatform.Instagram,
            SocialAccountId = account.Id,
            PostId = string.IsNullOrWhiteSpace(postId) ? null : postId,
            PublicReplyVariantsJson = JsonSerializer.Serialize(publicReplies),
            DmFlowJson = flowJson,
            Active = false,
            IsExample = true,
            DisplayOrder = 0
        };

        await _keywordService.InsertKeywordAsync(example);

        _notificationService.SuccessNotification(
            await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Example.Created"));

        return RedirectToAction("Edit", new { id = example.Id });
    }

    /// <summary>
    /// The admin counts as Spanish if the culture starts with "es" or the SEO code is "mx" or "es".
    /// </summary>
    private static bool IsSpanish(Language language)
    {
        // A null culture is treated as empty. For example "es-MX" is Spanish by culture, SEO code
        // "mx" is Spanish, and "en-US" with code "en" is not.
        return (language.LanguageCulture ?? string.Empty).StartsWith("es", StringComparison.OrdinalIgnoreCase)
            || string.Equals(language.UniqueSeoCode, "mx", StringComparison.OrdinalIgnoreCase)
            || string.Equals(language.UniqueSeoCode, "es", StringComparison.OrdinalIgnoreCase);
    }

    private async Task<string> ResolveLeadMagnetFlowJsonAsync(int storeId, Language language)
    {
        // Spanish first by default; for any other language the order is reversed so the English
        // template is tried first.
        var names = new[]
        {
            InstagramAutomationDefaults.ExampleLeadMagnetTemplateNameEs,
            InstagramAutomationDefaults.ExampleLeadMagnetTemplateNameEn
        };
        if (!IsSpanish(language))
            Array.Reverse(names);

        var templates = await _flowTemplateService.GetActiveTemplatesAsync(storeId);
        foreach (var name in names)
        {
            // Names match case-insensitively. A template with a blank flow is skipped so the other
            // language can still supply one.
            var template = templates.FirstOrDefault(template => string.Equals(template.Name, name, StringComparison.OrdinalIgnoreCase));
            if (template != null && !string.IsNullOrWhiteSpace(template.FlowJson))
                return template.FlowJson;
        }

        // Null means neither template was found, and CreateExample then uses a plain public reply.
        return null;
    }

    /// <summary>
    /// Lists the recent published media of a chosen owning account (post picker). Read-only: each call
    /// is bounded to 25 items and never stored. Entries without an https thumbnail or
    /// permalink carry null for that field.
    /// </summary>
    [HttpPost]
    [CheckPermission(InstagramPermissionConfigManager.KEYWORDS)]
    public async Task<IActionResult> GetAccountMedia(int socialAccountId)
    {
        // Checks run in order: account chosen, account visible in this store scope, token present.
        // Each failure is returned as Ok=false JSON rather than an HTTP error so the picker can
        // show the message.
        if (socialAccountId <= 0)
            return Json(new { Ok = false, message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.MediaSelector.SelectAccountFirst") });

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();

        var account = await _accountService.GetAccountByIdAsync(socialAccountId);
        // Same store-scope rule as CreateExample; an account from another store gets the same
        // "select account" message as a missing one.
        if (account == null || (account.StoreId != storeId && account.StoreId != 0 && storeId != 0))
            return Json(new { Ok = false, message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.MediaSelector.SelectAccountFirst") });

        var token = await _tokenService.GetDecryptedAccessTokenAsync(socialAccountId);
        if (string.IsNullOrWhiteSpace(token))
            return Json(new { Ok = false, message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.MediaSelector.NoToken") });

        try
        {
            var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
            // The Graph API version comes from the store's plugin settings, and 25 is passed as
            // the item limit.
            var media = await _metaGraphService.GetRecentMediaAsync(account.Platform, account.ExternalId, token, settings.GraphApiVersion, 25);

            // Captions are cut to 120 characters for the label, and the thumbnail falls back to
            // the media URL only when ThumbnailUrl is null.
            var items = media
                .Select(m => new
                {
                    id = m.Id,
                    label = string.IsNullOrEmpty(m.Caption)
                        ? string.Empty
                        : (m.Caption.Length > 120 ? m.Caption.Substring(0, 120) : m.Caption),
                    mediaType = m.MediaType,
                    thumbnailUrl = HttpsOrNull(m.ThumbnailUrl ?? m.MediaUrl),
                    permalink = HttpsOrNull(m.Permalink),
                    timestamp = m.Timestamp
                })
                .ToList();

            return Json(new { Ok = true, items });
        }
        catch (Exception exception)
        {
            // Only the exception message is logged, and the client gets a generic localized error.
            await _logger.ErrorAsync($"Instagram: failed to load account media for account {socialAccountId}: {exception.Message}");

            return Json(new { Ok = false, message = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.MediaSelector.Error") });
        }
    }

    #endregion
}

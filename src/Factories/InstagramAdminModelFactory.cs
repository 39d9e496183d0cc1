/*
 * Builds the view models for the plugin's admin pages: the setup checklist, accounts and tokens,
 * keywords, the approval queue, activity events, logs, flow templates, opt-outs, and the reusable
 * button and re-ask phrase catalogs. Search-model methods set the grid page size and fill filter
 * dropdowns. List methods read the active store scope, query a service with a zero-based page
 * index, and map each row through the matching single-item method. Single-item methods copy entity
 * values and convert UTC times to the admin user's time, or apply defaults when no entity is
 * given. Keyword models also get a derived response mode and a flow health check, and
 * BuildFlowDirtyMapAsync compares flow snapshots against the live catalogs.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Licensing;
using Nop.Plugin.Misc.InstagramAutomation.Models.Account;
using Nop.Plugin.Misc.InstagramAutomation.Models.ApprovalQueue;
using Nop.Plugin.Misc.InstagramAutomation.Models.Event;
using Nop.Plugin.Misc.InstagramAutomation.Models.FlowTemplate;
using Nop.Plugin.Misc.InstagramAutomation.Models.Keyword;
using Nop.Plugin.Misc.InstagramAutomation.Models.Library;
using Nop.Plugin.Misc.InstagramAutomation.Models.Log;
using Nop.Plugin.Misc.InstagramAutomation.Models.OptOut;
using Nop.Plugin.Misc.InstagramAutomation.Models.Token;
using Nop.Plugin.Misc.InstagramAutomation.Models.Onboarding;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Plugin.Misc.InstagramAutomation.Services.Library;
using Nop.Plugin.Misc.InstagramAutomation.Services.Onboarding;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Web.Framework.Models.Extensions;

namespace Nop.Plugin.Misc.InstagramAutomation.Factories;

/// <summary>
/// Prepares view models for the Instagram admin area.
/// </summary>
public class InstagramAdminModelFactory
{
    /// <summary>
    /// The injected services are the factory's only state. No method keeps anything between calls,
    /// so one instance can prepare any number of models in any order.
    /// </summary>
    private readonly IDateTimeHelper _dateTimeHelper;
    private readonly IFlowDefinitionParser _flowParser;
    private readonly IFlowTemplateService _flowTemplateService;
    private readonly IInstagramAccountService _accountService;
    private readonly IInstagramAutomationLicenseService _licenseService;
    private readonly IInstagramEventService _eventService;
    private readonly IInstagramFlowButtonService _flowButtonService;
    private readonly IInstagramFlowReaskPhraseService _reaskPhraseService;
    private readonly IInstagramKeywordService _keywordService;
    private readonly IInstagramLibraryUsageService _libraryUsageService;
    private readonly IInstagramPendingReplyService _pendingReplyService;
    private readonly IInstagramSetupStatusService _setupStatusService;
    private readonly IInstagramTokenService _tokenService;
    private readonly ILocalizationService _localizationService;
    private readonly IOptOutService _optOutService;
    private readonly ISettingService _settingService;
    private readonly ISocialEventLogService _eventLogService;
    private readonly IStoreContext _storeContext;

    /// <summary>
    /// Stores the services unchanged. No method does work until it is called.
    /// </summary>
    public InstagramAdminModelFactory(IDateTimeHelper dateTimeHelper,
        IFlowDefinitionParser flowParser,
        IFlowTemplateService flowTemplateService,
        IInstagramAccountService accountService,
        IInstagramAutomationLicenseService licenseService,
        IInstagramEventService eventService,
        IInstagramFlowButtonService flowButtonService,
        IInstagramFlowReaskPhraseService reaskPhraseService,
        IInstagramKeywordService keywordService,
        IInstagramLibraryUsageService libraryUsageService,
        IInstagramPendingReplyService pendingReplyService,
        IInstagramSetupStatusService setupStatusService,
        IInstagramTokenService tokenService,
        ILocalizationService localizationService,
        IOptOutService optOutService,
        ISettingService settingService,
        ISocialEventLogService eventLogService,
        IStoreContext storeContext)
    {
        _dateTimeHelper = dateTimeHelper;
        _flowParser = flowParser;
        _flowTemplateService = flowTemplateService;
        _accountService = accountService;
        _licenseService = licenseService;
        _eventService = eventService;
        _flowButtonService = flowButtonService;
        _reaskPhraseService = reaskPhraseService;
        _keywordService = keywordService;
        _libraryUsageService = libraryUsageService;
        _pendingReplyService = pendingReplyService;
        _setupStatusService = setupStatusService;
        _tokenService = tokenService;
        _localizationService = localizationService;
        _optOutService = optOutService;
        _settingService = settingService;
        _eventLogService = eventLogService;
        _storeContext = storeContext;
    }

    /// <summary>
    /// Prepare the available match modes for a dropdown.
    /// </summary>
    /// <param name="items">Collection to populate.</param>
    private async Task PrepareMatchModesAsync(IList<SelectListItem> items)
    {
        // Only these three match modes are offered, in this fixed order. Each option's value is
        // the numeric enum value as text, which matches the integer MatchModeId kept on the
        // keyword model.
        foreach (var mode in new[] { MatchMode.Word, MatchMode.Contains, MatchMode.Exact })
        {
            items.Add(new SelectListItem
            {
                Value = ((int)mode).ToString(),
                Text = await _localizationService.GetLocalizedEnumAsync(mode)
            });
        }
    }

    /// <summary>
    /// Prepare the connected accounts for a dropdown.
    /// </summary>
    /// <param name="items">Collection to populate.</param>
    private async Task PrepareAccountsAsync(IList<SelectListItem> items)
    {
        // The leading "0" option stands for no specific account. PrepareKeywordModelAsync maps a
        // keyword whose SocialAccountId is null to 0, so such a keyword preselects this option.
        items.Add(new SelectListItem
        {
            Value = "0",
            Text = await _localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.AllAccounts")
        });

        // The dropdown lists the accounts of the store scope currently chosen in the admin area,
        // not those of the keyword's own store.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // A page size of int.MaxValue loads every matching account in a single page, so the
        // dropdown is not cut off at a grid page size.
        foreach (var account in await _accountService.SearchAccountsAsync(storeId, pageIndex: 0, pageSize: int.MaxValue))
        {
            // An account with no label is shown by its username. The same label-or-username rule
            // is applied wherever this factory shows an account name.
            items.Add(new SelectListItem
            {
                Value = account.Id.ToString(),
                Text = string.IsNullOrEmpty(account.Label) ? account.Username : account.Label
            });
        }
    }

    /// <summary>
    /// Prepare the approval-queue statuses for a dropdown.
    /// </summary>
    /// <param name="items">Collection to populate.</param>
    /// <param name="withAll">Whether an "All" entry is prepended.</param>
    private async Task PreparePendingStatusesAsync(IList<SelectListItem> items, bool withAll)
    {
        // The "0" option is not a real status. The list method treats any status id of 0 or below
        // as "no filter", which is how this option selects all rows.
        if (withAll)
        {
            items.Add(new SelectListItem
            {
                Value = "0",
                Text = await _localizationService.GetResourceAsync("Admin.Common.All")
            });
        }

        // Every defined status is listed, sorted by its underlying value as Enum.GetValues returns
        // it. A status added to the enum therefore appears here without changes to this method.
        foreach (var status in Enum.GetValues<PendingReplyStatus>())
        {
            items.Add(new SelectListItem
            {
                Value = ((int)status).ToString(),
                Text = await _localizationService.GetLocalizedEnumAsync(status)
            });
        }
    }

    /// <summary>
    /// Prepare the activity-event statuses for a dropdown.
    /// </summary>
    /// <param name="items">Collection to populate.</param>
    private async Task PrepareEventStatusesAsync(IList<SelectListItem> items)
    {
        // Value "0" means "All", because PrepareEventListModelAsync turns a status id of 0 or
        // below into no status filter.
        items.Add(new SelectListItem
        {
            Value = "0",
            Text = await _localizationService.GetResourceAsync("Admin.Common.All")
        });

        // Each defined event status becomes one option, with its localized name as text and its
        // numeric value as the posted value.
        foreach (var status in Enum.GetValues<InstagramEventStatus>())
        {
            items.Add(new SelectListItem
            {
                Value = ((int)status).ToString(),
                Text = await _localizationService.GetLocalizedEnumAsync(status)
            });
        }
    }

    /// <summary>
    /// Prepare the log severities for a dropdown.
    /// </summary>
    /// <param name="items">Collection to populate.</param>
    private async Task PrepareLogLevelsAsync(IList<SelectListItem> items)
    {
        // Value "0" means "All", because PrepareLogListModelAsync turns a level id of 0 or below
        // into no level filter.
        items.Add(new SelectListItem
        {
            Value = "0",
            Text = await _localizationService.GetResourceAsync("Admin.Common.All")
        });

        // Each defined log level becomes one option, sorted by underlying value.
        foreach (var level in Enum.GetValues<SocialEventLogLevel>())
        {
            items.Add(new SelectListItem
            {
                Value = ((int)level).ToString(),
                Text = await _localizationService.GetLocalizedEnumAsync(level)
            });
        }
    }

    /// <summary>
    /// Prepare the guided-setup checklist.
    /// </summary>
    /// <returns>A task that returns the onboarding model.</returns>
    public async Task<OnboardingModel> PrepareOnboardingModelAsync()
    {
        // The checklist reflects the store scope currently selected in the admin area.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var status = await _setupStatusService.GetSetupStatusAsync(storeId);

        // The step counts and the completion flag are copied as the setup status service computed
        // them. They are not recalculated from the step list built below.
        var model = new OnboardingModel
        {
            RequiredStepCount = status.RequiredStepCount,
            CompletedRequiredStepCount = status.CompletedRequiredStepCount,
            IsComplete = status.IsComplete,
            AutomationEnabled = status.AutomationEnabled
        };

        // Each tuple links one setup-state property to its resource-key fragment, the admin
        // controller and action that its button opens, and an icon class. The Account and Token
        // steps both point at the account list.
        var steps = new (string Key, InstagramSetupStepState State, string Controller, string Action, string Icon)[]
        {
            ("MetaApp", status.MetaApp, "InstagramMetaApp", "Index", "fas fa-puzzle-piece"),
            ("Account", status.Account, "InstagramAccount", "List", "fas fa-user-circle"),
            ("Token", status.Token, "InstagramAccount", "List", "fas fa-key"),
            ("Keyword", status.Keyword, "InstagramKeyword", "List", "fas fa-comment-dots"),
            ("Flow", status.Flow, "InstagramFlowTemplate", "List", "fas fa-project-diagram")
        };

        // Steps are numbered from 1 in array order, so reordering the array also renumbers them.
        var number = 1;
        foreach (var step in steps)
        {
            // Completed takes priority over Blocked. A step flagged as both shows Completed, and a
            // step with neither flag shows Pending.
            var stepStatus = step.State.Completed
                ? OnboardingStepStatus.Completed
                : step.State.Blocked ? OnboardingStepStatus.Blocked : OnboardingStepStatus.Pending;

            // The three texts come from resource keys built from the step key. For example, Key
            // "Flow" reads "Plugins.Misc.InstagramAutomation.Onboarding.Step.Flow.Title". A new
            // step key therefore needs its Title, Description and Action resources defined.
            model.Steps.Add(new OnboardingStepModel
            {
                Number = number++,
                Title = await _localizationService.GetResourceAsync($"Plugins.Misc.InstagramAutomation.Onboarding.Step.{step.Key}.Title"),
                Description = await _localizationService.GetResourceAsync($"Plugins.Misc.InstagramAutomation.Onboarding.Step.{step.Key}.Description"),
                ActionText = await _localizationService.GetResourceAsync($"Plugins.Misc.InstagramAutomation.Onboarding.Step.{step.Key}.Action"),
                ActionController = step.Controller,
                ActionAction = step.Action,
                IconClass = step.Icon,
                Optional = step.State.Optional,
                Status = stepStatus
            });
        }

        return model;
    }

    /// <summary>
    /// Prepare the account search model.
    /// </summary>
    public Task<SocialAccountSearchModel> PrepareAccountSearchModelAsync(SocialAccountSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);
        // Only the page size is set, because the account grid has no dropdown filters. The model
        // is wrapped in a completed task so the method matches the async pattern of the others.
        searchModel.SetGridPageSize();
        return Task.FromResult(searchModel);
    }

    /// <summary>
    /// Prepare the account list.
    /// </summary>
    public async Task<SocialAccountListModel> PrepareAccountListModelAsync(SocialAccountSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Grid pages count from 1 and the service index counts from 0, so grid page 1 requests
        // index 0. SearchUsername narrows the list before paging.
        var accounts = await _accountService.SearchAccountsAsync(storeId,
            username: searchModel.SearchUsername,
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);

        // PrepareToGridAsync fills the grid model from the paged list. The delegate maps each
        // account through PrepareAccountModelAsync, so grid rows and the edit form use the same
        // field mapping.
        return await new SocialAccountListModel().PrepareToGridAsync(searchModel, accounts, () =>
        {
            return accounts.SelectAwait(async account => await PrepareAccountModelAsync(new SocialAccountModel(), account));
        });
    }

    /// <summary>
    /// Prepare an account model.
    /// </summary>
    public async Task<SocialAccountModel> PrepareAccountModelAsync(SocialAccountModel model, SocialAccount account)
    {
        // The model is required, but the account may be null. A null account means a blank form
        // for a new account.
        ArgumentNullException.ThrowIfNull(model);

        if (account is not null)
        {
            model.Id = account.Id;
            model.ExternalId = account.ExternalId;
            model.Username = account.Username;
            model.Label = account.Label;
            model.Active = account.Active;
            model.IsDefaultForPlatform = account.IsDefaultForPlatform;
            // Times are stored in UTC and converted to the current admin user's time zone for
            // display.
            model.CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(account.CreatedOnUtc, DateTimeKind.Utc);

            // The token is looked up for each account, including once per grid row. When no token
            // row exists, HasToken is false and every token field keeps its default.
            var token = await _tokenService.GetTokenByAccountIdAsync(account.Id);
            model.HasToken = token is not null;
            if (token is not null)
            {
                model.TokenType = token.TokenType;
                if (token.ExpiresAtUtc.HasValue)
                {
                    model.TokenExpiresAtUtc = await _dateTimeHelper.ConvertToUserTimeAsync(token.ExpiresAtUtc.Value, DateTimeKind.Utc);
                    // Expiry is judged on the raw UTC value against the current UTC clock, not on
                    // the converted display time. An expiry exactly equal to now already counts as
                    // expired. A token without an expiry leaves TokenExpired at its default.
                    model.TokenExpired = token.ExpiresAtUtc.Value <= DateTime.UtcNow;
                }

                if (token.RefreshedOnUtc.HasValue)
                {
                    model.TokenRefreshedOnUtc = await _dateTimeHelper.ConvertToUserTimeAsync(token.RefreshedOnUtc.Value, DateTimeKind.Utc);
                }
            }
        }
        else
        {
            // A new account form starts active.
            model.Active = true;
        }

        return model;
    }

    /// <summary>
    /// Prepare the token detail model for one account.
    /// </summary>
    public async Task<TokenModel> PrepareTokenModelAsync(SocialAccount account)
    {
        // Unlike the account model, the token page needs an existing account. A null account
        // throws instead of producing a blank form.
        ArgumentNullException.ThrowIfNull(account);

        var token = await _tokenService.GetTokenByAccountIdAsync(account.Id);
        // The label falls back to the username. TokenType stays null through the null-conditional
        // access when the account has no token.
        var model = new TokenModel
        {
            AccountId = account.Id,
            AccountLabel = string.IsNullOrEmpty(account.Label) ? account.Username : account.Label,
            HasToken = token is not null,
            TokenType = token?.TokenType
        };

        // No expired flag is computed here. Only the two display times are converted, and each
        // only when it has a value.
        if (token is not null)
        {
            if (token.ExpiresAtUtc.HasValue)
            {
                model.ExpiresAtUtc = await _dateTimeHelper.ConvertToUserTimeAsync(token.ExpiresAtUtc.Value, DateTimeKind.Utc);
            }

            if (token.RefreshedOnUtc.HasValue)
            {
                model.RefreshedOnUtc = await _dateTimeHelper.ConvertToUserTimeAsync(token.RefreshedOnUtc.Value, DateTimeKind.Utc);
            }
        }

        return model;
    }

    /// <summary>
    /// Prepare the keyword search model.
    /// </summary>
    public async Task<KeywordSearchModel> PrepareKeywordSearchModelAsync(KeywordSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // The page size is set before the store lookups so it is always applied, even if a later
        // step changes the model further.
        searchModel.SetGridPageSize();

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // A one-row query is enough to read TotalCount. It tells the page whether the store scope
        // has any keywords at all, independent of the search text.
        var existing = await _keywordService.SearchKeywordsAsync(storeId, pageIndex: 0, pageSize: 1);
        searchModel.HasKeywords = existing.TotalCount > 0;

        // This filter dropdown lists every account in the scope without a "0" entry, unlike the
        // editor dropdown built by PrepareAccountsAsync.
        foreach (var account in await _accountService.SearchAccountsAsync(storeId, pageIndex: 0, pageSize: int.MaxValue))
        {
            searchModel.AvailableAccounts.Add(new SelectListItem
            {
                Value = account.Id.ToString(),
                Text = string.IsNullOrEmpty(account.Label) ? account.Username : account.Label
            });
        }

        // License and trial data are read only for unlicensed stores. A licensed store leaves
        // ShowTrialBanner at its default.
        try
        {
            storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            if (!await _licenseService.IsStoreLicensedAsync(storeId))
            {
                // Trial usage comes back as a pair of used and allowed keyword counts and is
                // copied as-is. TrialLocked is asked from the license service separately rather
                // than derived by comparing used with quota.
                var (used, quota) = await _licenseService.GetTrialKeywordUsageAsync(storeId);
                searchModel.ShowTrialBanner = true;
                searchModel.TrialUsed = used;
                searchModel.TrialQuota = quota;
                searchModel.TrialLocked = await _licenseService.IsKeywordCreationLockedAsync(storeId);
                // The purchase link setting is loaded for store 0, the shared value for all
                // stores. When the setting is blank, a built-in address is used instead.
                var settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(0);
                searchModel.PurchaseUrl = string.IsNullOrWhiteSpace(settings.LicensePurchaseUrl)
                    ? "https://www.vendor.example"
                    : settings.LicensePurchaseUrl;
            }
        }
        catch
        {
            // Any exception in the license block hides the banner and clears the lock flag, so the
            // keyword page still renders. Values assigned before the failure, such as TrialUsed,
            // stay on the model.
            searchModel.ShowTrialBanner = false;
            searchModel.TrialLocked = false;
        }

        return searchModel;
    }

    /// <summary>
    /// Prepare the paged keyword list.
    /// </summary>
    public async Task<KeywordListModel> PrepareKeywordListModelAsync(KeywordSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // SearchKeyword filters the rows, and the grid's 1-based page becomes the service's
        // zero-based index.
        var keywords = await _keywordService.SearchKeywordsAsync(storeId,
            keyword: searchModel.SearchKeyword,
            pageIndex: searchModel.Page - 1,
            pageSize: searchModel.PageSize);

        return await new KeywordListModel().PrepareToGridAsync(searchModel, keywords, () =>
        {
            // Each row goes through the full editor preparation. Every grid row therefore also
            // gets a flow health check and both editor dropdowns filled.
            return keywords.SelectAwait(async keyword => await PrepareKeywordModelAsync(new KeywordModel(), keyword));
        });
    }

    /// <summary>
    /// Prepare a keyword model including dropdown lists.
    /// </summary>
    public async Task<KeywordModel> PrepareKeywordModelAsync(KeywordModel model, InstagramKeyword keyword)
    {
        ArgumentNullException.ThrowIfNull(model);

        if (keyword is not null)
        {
            // Trigger variants come from the keyword service. The editor shows them one per line,
            // and VariantsCount gives the number for the grid.
            var variants = _keywordService.GetTriggerVariants(keyword);
            model.Id = keyword.Id;
            model.Keyword = keyword.Keyword;
            model.KeywordVariants = string.Join(Environment.NewLine, variants);
            model.VariantsCount = variants.Count;
            model.IsExample = keyword.IsExample;
            model.MatchModeId = keyword.MatchModeId;
            model.MatchModeName = await _localizationService.GetLocalizedEnumAsync(keyword.MatchMode);
            model.NormalizeAccents = keyword.NormalizeAccents;
            // A keyword tied to no account maps to 0, the "All accounts" option in the editor
            // dropdown.
            model.SocialAccountId = keyword.SocialAccountId ?? 0;
            model.PostId = keyword.PostId;
            // Public reply variants are stored as a JSON string array and edited as one variant
            // per line.
            model.PublicReplyVariants = JsonArrayToLines(keyword.PublicReplyVariantsJson);
            model.DmText = keyword.DmText;
            model.ResourceUrl = keyword.ResourceUrl;
            model.DmFlowJson = keyword.DmFlowJson;
            model.AutoApprove = keyword.AutoApprove;
            model.Active = keyword.Active;
            model.DisplayOrder = keyword.DisplayOrder;
            // The response mode is not stored on the keyword. It is inferred from which DM fields
            // are filled, so saving a keyword must clear the fields of the other modes to keep the
            // shown mode stable.
            model.ResponseModeId = (int)DeriveResponseMode(keyword);
            (model.HealthStatus, model.HealthReason) = await ComputeFlowHealthAsync(keyword.DmFlowJson);
        }
        else
        {
            // A new keyword starts active, with accent normalization on, Contains matching and
            // PublicOnly response. No flow health is computed, so the health fields keep their
            // defaults.
            model.Active = true;
            model.NormalizeAccents = true;
            model.MatchModeId = (int)MatchMode.Contains;
            model.ResponseModeId = (int)ResponseMode.PublicOnly;
        }

        // Both dropdowns are filled for new and existing keywords. Items are appended to whatever
        // the lists already hold.
        await PrepareMatchModesAsync(model.AvailableMatchModes);
        await PrepareAccountsAsync(model.AvailableAccounts);

        return model;
    }

    /// <summary>
    /// Derive the keyword editor response mode from the stored row values.
    /// </summary>
    private static ResponseMode DeriveResponseMode(InstagramKeyword keyword)
    {
        // A flow with steps takes priority over the plain DM fields. For example, a keyword with
        // DmText "Hi" and DmFlowJson {"steps":[{}]} is GuidedFlow.
        if (FlowJsonHasSteps(keyword.DmFlowJson))
        {
            return ResponseMode.GuidedFlow;
        }

        // Without steps, any non-blank DmText or ResourceUrl gives PublicAndDm. For example,
        // DmText "Hi" with an empty flow is PublicAndDm, and all three fields blank give
        // PublicOnly.
        return !string.IsNullOrWhiteSpace(keyword.DmText) || !string.IsNullOrWhiteSpace(keyword.ResourceUrl)
            ? ResponseMode.PublicAndDm
            : ResponseMode.PublicOnly;
    }

    /// <summary>
    /// Check whether a flow envelope JSON document declares at least one flow step.
    /// </summary>
    /// <param name="flowJson">Serialized flow envelope.</param>
    /// <returns>True when the envelope declares at least one step.</returns>
    private static bool FlowJsonHasSteps(string flowJson)
    {
        // Null, empty or whitespace JSON means no steps and is never parsed.
        if (string.IsNullOrWhiteSpace(flowJson))
        {
            return false;
        }

        try
        {
            // The root must be an object whose "steps" property is a non-empty array.
            // TryGetProperty matches the name case-sensitively, so "Steps" counts as absent, and
            // {"steps":[]} or a root array both give false.
            using var document = JsonDocument.Parse(flowJson);
            return document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("steps", out var steps)
                && steps.ValueKind == JsonValueKind.Array
                && steps.GetArrayLength() > 0;
        }
        catch (JsonException)
        {
            // Malformed JSON counts as having no steps, so such a keyword is shown as PublicAndDm
            // or PublicOnly instead of failing the page.
            return false;
        }
    }

    /// <summary>
    /// Convert a serialized JSON string array into newline-separated lines.
    /// </summary>
    private static string JsonArrayToLines(string json)
    {
        // Blank input gives an empty editor box.
        if (string.IsNullOrWhiteSpace(json))
        {
            return string.Empty;
        }

        try
        {
            // For example, ["Thanks!","Check your DM"] becomes two lines. The JSON literal null
            // deserializes to null and gives an empty string.
            var values = JsonSerializer.Deserialize<List<string>>(json);
            return values is null ? string.Empty : string.Join(Environment.NewLine, values);
        }
        catch (JsonException)
        {
            // Text that is not a JSON string array, such as plain text or [1,2], is returned
            // unchanged, so the editor still shows the stored value.
            return json;
        }
    }

    /// <summary>
    /// Prepare the approval-queue search model.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>A task that returns the populated search model.</returns>
    public async Task<PendingReplySearchModel> PreparePendingReplySearchModelAsync(PendingReplySearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // A status of 0, which is the "All" entry, is replaced by Pending when the search
        // page first opens. The queue therefore starts filtered to items that need action.
        if (searchModel.SearchStatusId == 0)
        {
            searchModel.SearchStatusId = (int)PendingReplyStatus.Pending;
        }

        // withAll adds the "0" option, which the list method reads as no filter once a user picks
        // it.
        await PreparePendingStatusesAsync(searchModel.AvailableStatuses, withAll: true);
        // The page size is set after the status list so the returned model is complete for the
        // view.
        searchModel.SetGridPageSize();

        return searchModel;
    }

    /// <summary>
    /// Prepare the paged approval-queue list.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>A task that returns the populated list model.</returns>
    public async Task<PendingReplyListModel> PreparePendingReplyListModelAsync(PendingReplySearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // A status id of 0 or below means no filter. Any positive id is cast to the enum without
        // checking that it is defined.
        PendingReplyStatus? status = searchModel.SearchStatusId <= 0 ? null : (PendingReplyStatus)searchModel.SearchStatusId;

        // The queue is limited to the active store scope, and the grid's 1-based page becomes a
        // zero-based index.
        var replies = await _pendingReplyService.SearchPendingRepliesAsync(storeId, status,
            pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        return await new PendingReplyListModel().PrepareToGridAsync(searchModel, replies, () =>
        {
            // Each row is mapped by PreparePendingReplyModelAsync, which also looks up the row's
            // account.
            return replies.SelectAwait(async reply => await PreparePendingReplyModelAsync(reply));
        });
    }

    /// <summary>
    /// Prepare a pending-reply model.
    /// </summary>
    /// <param name="reply">Pending reply.</param>
    /// <returns>A task that returns the model.</returns>
    public async Task<PendingReplyModel> PreparePendingReplyModelAsync(InstagramPendingReply reply)
    {
        ArgumentNullException.ThrowIfNull(reply);

        // The account is looked up for each reply. If it no longer exists, AccountLabel is null
        // rather than the method failing.
        var account = await _accountService.GetAccountByIdAsync(reply.SocialAccountId);

        // FromUser shows the stored username when present and otherwise the raw sender value.
        // IsSimulated is true only for the SimulatedTrial status.
        return new PendingReplyModel
        {
            Id = reply.Id,
            CommentId = reply.CommentId,
            FromUser = reply.FromUsername ?? reply.FromUser,
            PublicReplyText = reply.PublicReplyText,
            DmText = reply.DmText,
            ResourceUrl = reply.ResourceUrl,
            StatusId = reply.StatusId,
            StatusName = await _localizationService.GetLocalizedEnumAsync(reply.Status),
            IsSimulated = reply.Status == PendingReplyStatus.SimulatedTrial,
            AccountLabel = account is null ? null : (string.IsNullOrEmpty(account.Label) ? account.Username : account.Label),
            Attempts = reply.Attempts,
            TraceId = reply.TraceId,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(reply.CreatedOnUtc, DateTimeKind.Utc)
        };
    }

    /// <summary>
    /// Prepare the activity search model.
    /// </summary>
    public async Task<EventSearchModel> PrepareEventSearchModelAsync(EventSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // The status filter gets an "All" option followed by every event status.
        await PrepareEventStatusesAsync(searchModel.AvailableStatuses);
        searchModel.SetGridPageSize();

        return searchModel;
    }

    /// <summary>
    /// Prepare the paged activity list.
    /// </summary>
    public async Task<EventListModel> PrepareEventListModelAsync(EventSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // A status id of 0 or below means no filter. Positive ids are cast to the enum as they
        // are.
        InstagramEventStatus? status = searchModel.SearchStatusId <= 0 ? null : (InstagramEventStatus)searchModel.SearchStatusId;

        var events = await _eventService.SearchEventsAsync(storeId, status,
            pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        return await new EventListModel().PrepareToGridAsync(searchModel, events, () =>
        {
            // Grid rows pass false, so the raw JSON envelope is left out of list data and only a
            // detail view that asks for it receives it.
            return events.SelectAwait(async item => await PrepareEventModelAsync(item, false));
        });
    }

    /// <summary>
    /// Prepare an activity model.
    /// </summary>
    /// <param name="instagramEvent">Activity row.</param>
    /// <param name="includeRawJson">Whether to include the raw JSON envelope.</param>
    public async Task<EventModel> PrepareEventModelAsync(InstagramEvent instagramEvent, bool includeRawJson)
    {
        ArgumentNullException.ThrowIfNull(instagramEvent);

        // StatusId is cast straight to the enum for its localized name. ProcessedOn is set below
        // only for events that have a processing time.
        var model = new EventModel
        {
            Id = instagramEvent.Id,
            EventId = instagramEvent.EventId,
            Type = instagramEvent.Type,
            StatusId = instagramEvent.StatusId,
            StatusName = await _localizationService.GetLocalizedEnumAsync((InstagramEventStatus)instagramEvent.StatusId),
            TraceId = instagramEvent.TraceId,
            ReceivedOn = await _dateTimeHelper.ConvertToUserTimeAsync(instagramEvent.ReceivedOnUtc, DateTimeKind.Utc)
        };

        if (instagramEvent.ProcessedOnUtc.HasValue)
        {
            model.ProcessedOn = await _dateTimeHelper.ConvertToUserTimeAsync(instagramEvent.ProcessedOnUtc.Value, DateTimeKind.Utc);
        }

        // RawJson stays null unless the caller asks for it.
        if (includeRawJson)
        {
            model.RawJson = instagramEvent.RawJson;
        }

        return model;
    }

    /// <summary>
    /// Prepare the log search model.
    /// </summary>
    public async Task<LogSearchModel> PrepareLogSearchModelAsync(LogSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        await PrepareLogLevelsAsync(searchModel.AvailableLevels);
        searchModel.SetGridPageSize();

        return searchModel;
    }

    /// <summary>
    /// Prepare the paged log list.
    /// </summary>
    public async Task<LogListModel> PrepareLogListModelAsync(LogSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // A level id of 0 or below means all levels. Positive ids are cast to the enum as they
        // are.
        SocialEventLogLevel? level = searchModel.SearchLevelId <= 0 ? null : (SocialEventLogLevel)searchModel.SearchLevelId;

        // The admin user's time zone is read once and used for both date bounds, so the filter
        // dates are read as local dates.
        var timeZone = await _dateTimeHelper.GetCurrentTimeZoneAsync();
        var fromUtc = searchModel.SearchCreatedFrom is null
            ? (DateTime?)null
            : _dateTimeHelper.ConvertToUtcTime(searchModel.SearchCreatedFrom.Value, timeZone);

        // The end date is moved forward one day before conversion, so entries from later on the
        // chosen day still fall before the bound. For example, a range from the 5th to the 5th
        // becomes the local midnights starting the 5th and the 6th, converted to UTC.
        var toUtc = searchModel.SearchCreatedTo is null
            ? (DateTime?)null
            : _dateTimeHelper.ConvertToUtcTime(searchModel.SearchCreatedTo.Value.AddDays(1), timeZone);

        // Each filter is passed through as given. A null bound or trace id leaves that part of the
        // search open.
        var entries = await _eventLogService.SearchLogAsync(storeId, level: level,
            traceId: searchModel.SearchTraceId, createdOnFromUtc: fromUtc, createdOnToUtc: toUtc,
            pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        return await new LogListModel().PrepareToGridAsync(searchModel, entries, () =>
        {
            // Each entry goes through the entity overload, so grid rows and the detail view map
            // fields the same way.
            return entries.SelectAwait(async entry => await PrepareLogModelAsync(entry));
        });
    }

    /// <summary>
    /// Prepare a log entry model by identifier.
    /// </summary>
    /// <param name="id">Log entry identifier.</param>
    /// <returns>A task that returns the model, or null when not found.</returns>
    public async Task<LogModel> PrepareLogModelAsync(int id)
    {
        // A missing entry returns null instead of throwing, so the caller decides how to handle an
        // unknown id.
        var entry = await _eventLogService.GetLogByIdAsync(id);
        return entry is null ? null : await PrepareLogModelAsync(entry);
    }

    /// <summary>
    /// Prepare a log entry model.
    /// </summary>
    /// <param name="entry">Log entry.</param>
    public async Task<LogModel> PrepareLogModelAsync(SocialEventLog entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        // ContextJson is passed through as stored text and not parsed. The level name is localized
        // from the entry's enum value.
        return new LogModel
        {
            Id = entry.Id,
            LevelId = entry.LevelId,
            LevelName = await _localizationService.GetLocalizedEnumAsync(entry.Level),
            Step = entry.Step,
            Message = entry.Message,
            TraceId = entry.TraceId,
            ContextJson = entry.ContextJson,
            SocialAccountId = entry.SocialAccountId,
            StoreId = entry.StoreId,
            StatusId = entry.StatusId,
            CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(entry.CreatedOnUtc, DateTimeKind.Utc)
        };
    }

    /// <summary>
    /// Prepare the flow template search model.
    /// </summary>
    public Task<FlowTemplateSearchModel> PrepareFlowTemplateSearchModelAsync(FlowTemplateSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);
        searchModel.SetGridPageSize();
        return Task.FromResult(searchModel);
    }

    /// <summary>
    /// Prepare the paged flow template list.
    /// </summary>
    public async Task<FlowTemplateListModel> PrepareFlowTemplateListModelAsync(FlowTemplateSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // SearchName filters templates within the active store scope, and the grid's page becomes
        // a zero-based index.
        var templates = await _flowTemplateService.SearchTemplatesAsync(storeId, searchModel.SearchName,
            pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        return await new FlowTemplateListModel().PrepareToGridAsync(searchModel, templates, () =>
        {
            // Each row uses the same preparation as the edit form, so every row also builds a
            // category dropdown.
            return templates.SelectAwait(async template => await PrepareFlowTemplateModelAsync(new FlowTemplateModel(), template));
        });
    }

    /// <summary>
    /// Prepare a flow template model.
    /// </summary>
    public async Task<FlowTemplateModel> PrepareFlowTemplateModelAsync(FlowTemplateModel model, InstagramFlowTemplate template)
    {
        ArgumentNullException.ThrowIfNull(model);

        if (template is not null)
        {
            model.Id = template.Id;
            model.Name = template.Name;
            model.Description = template.Description;
            model.FlowJson = template.FlowJson;
            // Unlike keywords, a template stores its response mode directly instead of deriving
            // it.
            model.ResponseModeId = template.ResponseModeId;
            model.BusinessCategoryId = template.BusinessCategoryId;
            model.Active = template.Active;
            model.CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(template.CreatedOnUtc, DateTimeKind.Utc);
        }
        else
        {
            model.Active = true;

            // A non-zero ResponseModeId already on the model is kept. Only an unset value on a new
            // template falls back to GuidedFlow.
            if (model.ResponseModeId == 0)
            {
                model.ResponseModeId = (int)ResponseMode.GuidedFlow;
            }
        }

        // Only PublicAndDm gets its own label. Every other response mode id is shown with the
        // GuidedFlow label.
        model.ResponseModeName = await _localizationService.GetResourceAsync(model.ResponseModeId == (int)ResponseMode.PublicAndDm
            ? "Plugins.Misc.InstagramAutomation.Keyword.ResponseMode.PublicAndDm"
            : "Plugins.Misc.InstagramAutomation.Keyword.ResponseMode.GuidedFlow");

        // The category name goes through the same lookup as the dropdown options, so an unknown id
        // shows the None label.
        model.BusinessCategoryName = await GetBusinessCategoryNameAsync(model.BusinessCategoryId);

        // Every defined category becomes an option, and the model's current category is marked
        // Selected. Options are appended, so a model passed in with options already present keeps
        // them.
        foreach (var category in Enum.GetValues<TemplateBusinessCategory>())
        {
            model.AvailableBusinessCategories.Add(new SelectListItem
            {
                Value = ((int)category).ToString(),
                Text = await GetBusinessCategoryNameAsync((int)category),
                Selected = (int)category == model.BusinessCategoryId
            });
        }

        return model;
    }

    /// <summary>
    /// Resolve the localized label for a business-category value.
    /// </summary>
    private async Task<string> GetBusinessCategoryNameAsync(int businessCategoryId)
    {
        // Unknown category ids are labelled as None, so stale or out-of-range values still get a
        // resource key.
        var category = Enum.IsDefined(typeof(TemplateBusinessCategory), businessCategoryId)
            ? (TemplateBusinessCategory)businessCategoryId
            : TemplateBusinessCategory.None;

        // The enum member name becomes the key suffix, so TemplateBusinessCategory.None reads
        // "Plugins.Misc.InstagramAutomation.FlowTemplate.Category.None". Renaming a member
        // therefore changes the resource key it needs.
        return await _localizationService.GetResourceAsync($"Plugins.Misc.InstagramAutomation.FlowTemplate.Category.{category}");
    }

    /// <summary>
    /// Prepare the opt-out search model.
    /// </summary>
    public Task<OptOutSearchModel> PrepareOptOutSearchModelAsync(OptOutSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);
        searchModel.SetGridPageSize();
        return Task.FromResult(searchModel);
    }

    /// <summary>
    /// Prepare the paged opt-out list.
    /// </summary>
    public async Task<OptOutListModel> PrepareOptOutListModelAsync(OptOutSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // FromUser filters opt-outs within the active store scope, and the grid's page becomes a
        // zero-based index.
        var optOuts = await _optOutService.SearchOptOutsAsync(storeId, fromUser: searchModel.SearchFromUser,
            pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        return await new OptOutListModel().PrepareToGridAsync(searchModel, optOuts, () =>
        {
            // Grid rows pass false, so the account dropdown is built only for the edit form.
            return optOuts.SelectAwait(async optOut => await PrepareOptOutModelAsync(new OptOutModel(), optOut, false));
        });
    }

    /// <summary>
    /// Prepare an opt-out model.
    /// </summary>
    public async Task<OptOutModel> PrepareOptOutModelAsync(OptOutModel model, SocialOptOut optOut, bool prepareAccounts)
    {
        ArgumentNullException.ThrowIfNull(model);

        if (optOut is not null)
        {
            model.Id = optOut.Id;
            model.SocialAccountId = optOut.SocialAccountId;
            model.FromUser = optOut.FromUser;
            model.CreatedOn = await _dateTimeHelper.ConvertToUserTimeAsync(optOut.CreatedOnUtc, DateTimeKind.Utc);

            // The account label is looked up for each opt-out, and it is null when the account is
            // missing.
            var account = await _accountService.GetAccountByIdAsync(optOut.SocialAccountId);
            model.AccountLabel = account is null ? null : (string.IsNullOrEmpty(account.Label) ? account.Username : account.Label);
        }

        // The dropdown is filled for both new and existing opt-outs when requested.
        if (prepareAccounts)
        {
            await PrepareConnectedAccountsAsync(model.AvailableAccounts);
        }

        return model;
    }

    /// <summary>
    /// Prepare the connected accounts for a dropdown.
    /// </summary>
    private async Task PrepareConnectedAccountsAsync(IList<SelectListItem> items)
    {
        // Unlike PrepareAccountsAsync, no "All accounts" option is added, so each choice is a
        // concrete account from the active store scope.
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        foreach (var account in await _accountService.SearchAccountsAsync(storeId, pageIndex: 0, pageSize: int.MaxValue))
        {
            items.Add(new SelectListItem
            {
                Value = account.Id.ToString(),
                Text = string.IsNullOrEmpty(account.Label) ? account.Username : account.Label
            });
        }
    }

    /// <summary>
    /// Compute the flow health indicator for a keyword's DM flow.
    /// </summary>
    /// <param name="flowJson">Serialized flow envelope.</param>
    /// <returns>A task that returns the status and the summary reason.</returns>
    private async Task<(string HealthStatus, string HealthReason)> ComputeFlowHealthAsync(string flowJson)
    {
        // A flow the parser cannot produce gives "none" with an empty reason. Keywords without a
        // flow show this state.
        var flow = _flowParser.Parse(flowJson);
        if (flow is null)
        {
            return (HealthStatus: "none", HealthReason: string.Empty);
        }

        // Errors take priority over warnings. For example, a flow with one warning and one error
        // reports "error" with the error's message.
        var result = _flowParser.Validate(flow);
        if (result.HasErrors)
        {
            // The findings list holds both errors and warnings, told apart by IsError. First
            // assumes HasErrors means at least one entry has IsError set, and the first such entry
            // in list order supplies the reason.
            var error = result.Errors.First(error => error.IsError);
            return (HealthStatus: "error", HealthReason: await ResolveFindingMessageAsync(error));
        }

        if (result.HasWarnings)
        {
            // With no errors, the first non-error finding in list order is used as the warning
            // reason.
            var warning = result.Errors.First(error => !error.IsError);
            return (HealthStatus: "warning", HealthReason: await ResolveFindingMessageAsync(warning));
        }

        // A parsed flow with no findings is "ok" with an empty reason.
        return (HealthStatus: "ok", HealthReason: string.Empty);
    }

    /// <summary>
    /// Resolve the full, specific message of a flow validation finding, falling back
    /// to the generic summary when the finding has no dedicated message.
    /// </summary>
    /// <param name="finding">Validation finding.</param>
    private async Task<string> ResolveFindingMessageAsync(FlowValidationError finding)
    {
        // Each finding code maps to its own resource key. When that resource resolves to an empty
        // string or to the key itself, the generic summary text is used instead, so the reason is
        // never blank or a raw key because a specific message is missing.
        var key = FlowValidationLocalizer.ResourceKey(finding.Code);
        // GetResourceAsync can return the key itself for a missing resource, which is why the
        // comparison below checks for the key as well as an empty string.
        var message = await _localizationService.GetResourceAsync(key);

        return string.IsNullOrEmpty(message) || message == key
            ? await _localizationService.GetResourceAsync(FlowValidationLocalizer.SummaryKey)
            : message;
    }

    /// <summary>
    /// Build a map keyed by catalog button/phrase reference that is true when a flow's
    /// catalog reference snapshot has drifted from its live catalog row.
    /// </summary>
    /// <param name="flowJson">Serialized flow envelope.</param>
    /// <param name="storeId">Store identifier.</param>
    /// <returns>A task that returns catalog button/phrase identifier to dirty flag.</returns>
    public async Task<IDictionary<string, bool>> BuildFlowDirtyMapAsync(string flowJson, int storeId)
    {
        // Keys take the form "button-{id}" or "phrase-{id}". A value of true means the flow's copy
        // differs from the live catalog row.
        var map = new Dictionary<string, bool>();
        var flow = _flowParser.Parse(flowJson);
        // Unparseable JSON or a flow without a step list returns an empty map.
        if (flow?.Steps is null)
        {
            return map;
        }

        // The whole catalogs of the store are loaded once and indexed by Id, so each reference in
        // the flow costs one dictionary lookup instead of a query.
        var buttons = (await _flowButtonService.GetAllButtonsAsync(storeId, pageIndex: 0, pageSize: int.MaxValue))
            .ToDictionary(button => button.Id, button => button);
        var phrases = (await _reaskPhraseService.GetAllPhrasesAsync(storeId, pageIndex: 0, pageSize: int.MaxValue))
            .ToDictionary(phrase => phrase.Id, phrase => phrase);

        foreach (var step in flow.Steps)
        {
            // A step with a null transition list is treated as having none.
            foreach (var transition in step.Transitions ?? new List<FlowTransition>())
            {
                // Transitions without a catalog button id, or with an id of 0 or below, are inline
                // buttons and are not checked.
                if (!transition.CatalogButtonId.HasValue || transition.CatalogButtonId.Value <= 0)
                {
                    continue;
                }

                var key = "button-" + transition.CatalogButtonId.Value;
                // Only the first reference to a button decides its flag. A later transition that
                // reuses the same button id is not compared, even if its copy differs.
                if (!map.ContainsKey(key))
                {
                    // A button id that is not in the catalog maps to false through the
                    // short-circuit, not to dirty.
                    map[key] = buttons.TryGetValue(transition.CatalogButtonId.Value, out var button)
                        && IsButtonSnapshotDirty(transition, button);
                }
            }

            // A step without re-ask settings, or with a null attempt list, adds no phrase entries.
            foreach (var attempt in step.Reask?.Attempts ?? new List<FlowReaskAttempt>())
            {
                // Attempts without a phrase id, or with an id of 0 or below, use free text and are
                // skipped.
                if (!attempt.PhraseId.HasValue || attempt.PhraseId.Value <= 0)
                {
                    continue;
                }

                var key = "phrase-" + attempt.PhraseId.Value;
                if (map.ContainsKey(key))
                {
                    continue;
                }

                // A phrase id that is missing from the catalog is recorded as not dirty.
                if (!phrases.TryGetValue(attempt.PhraseId.Value, out var phrase))
                {
                    map[key] = false;
                    continue;
                }

                // Both texts are trimmed and compared ordinally. For example, " Hi " against "Hi"
                // is clean, but "hi" against "Hi" is dirty.
                var snapshot = (attempt.Text ?? string.Empty).Trim();
                var current = (phrase.Text ?? string.Empty).Trim();
                map[key] = !string.Equals(snapshot, current, StringComparison.Ordinal);
            }
        }

        return map;
    }

    /// <summary>
    /// Decide whether a catalog-backed transition's inline snapshot has drifted from its
    /// live catalog row on label, effective payload, or normalized synonym set.
    /// </summary>
    /// <param name="transition">Flow transition carrying the snapshot.</param>
    /// <param name="button">Live catalog button row.</param>
    private static bool IsButtonSnapshotDirty(FlowTransition transition, InstagramFlowButton button)
    {
        // Labels are compared first, trimmed and case-sensitive. A label change alone makes the
        // snapshot dirty.
        var snapshotLabel = (transition.Label ?? string.Empty).Trim();
        var liveLabel = (button.Label ?? string.Empty).Trim();
        if (!string.Equals(snapshotLabel, liveLabel, StringComparison.Ordinal))
        {
            return true;
        }

        // A blank payload falls back to the label on both sides, matching EffectivePayload in
        // PrepareFlowButtonModelAsync. For example, a snapshot with label "Yes" and no payload
        // matches a live row whose payload is "Yes".
        var snapshotPayload = string.IsNullOrWhiteSpace(transition.Payload) ? snapshotLabel : transition.Payload.Trim();
        var livePayload = string.IsNullOrWhiteSpace(button.Payload) ? liveLabel : button.Payload.Trim();
        if (!string.Equals(snapshotPayload, livePayload, StringComparison.Ordinal))
        {
            return true;
        }

        // Synonyms are trimmed, blanks are dropped, and the rest are sorted ordinally, so only
        // order and padding are ignored. For example, ["yes"," y",""] equals ["y","yes"], while
        // case differences or an extra duplicate still count as drift.
        var snapshotSynonyms = (transition.Expected ?? new List<string>())
            .Select(value => value.Trim()).Where(value => value.Length > 0).OrderBy(value => value, StringComparer.Ordinal).ToList();
        var liveSynonyms = FlowButtonSynonyms.FromJson(button.SynonymsJson)
            .Select(value => value.Trim()).Where(value => value.Length > 0).OrderBy(value => value, StringComparer.Ordinal).ToList();

        // Equal labels, effective payloads and normalized synonym lists mean the snapshot is
        // clean.
        return !snapshotSynonyms.SequenceEqual(liveSynonyms, StringComparer.Ordinal);
    }

    /// <summary>
    /// Prepare the reusable-button catalog search model.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>A task that returns the populated search model.</returns>
    public Task<FlowButtonSearchModel> PrepareFlowButtonSearchModelAsync(FlowButtonSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // The button catalog grid needs no dropdowns, so only the page size is set.
        searchModel.SetGridPageSize();
        return Task.FromResult(searchModel);
    }

    /// <summary>
    /// Prepare the paged reusable-button catalog list.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>A task that returns the populated list model.</returns>
    public async Task<FlowButtonListModel> PrepareFlowButtonListModelAsync(FlowButtonSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var buttons = await _flowButtonService.GetAllButtonsAsync(storeId, search: searchModel.SearchLabel,
            pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);
        // Usage counts are loaded once for the whole store, not per page, and each row is then
        // looked up by button id.
        var usage = await _libraryUsageService.GetButtonUsageAsync(storeId);

        return await new FlowButtonListModel().PrepareToGridAsync(searchModel, buttons, () =>
        {
            return buttons.SelectAwait(async button =>
            {
                var buttonModel = await PrepareFlowButtonModelAsync(new FlowButtonModel(), button);
                // A button that no flow uses is missing from the usage map, and GetValueOrDefault
                // gives it 0.
                buttonModel.InUseCount = usage.GetValueOrDefault(button.Id);

                return buttonModel;
            });
        });
    }

    /// <summary>
    /// Prepare a reusable-button catalog model.
    /// </summary>
    /// <param name="model">Model to populate.</param>
    /// <param name="button">Button entity (null when preparing a new model).</param>
    /// <returns>A task that returns the populated model.</returns>
    public Task<FlowButtonModel> PrepareFlowButtonModelAsync(FlowButtonModel model, InstagramFlowButton button)
    {
        ArgumentNullException.ThrowIfNull(model);

        if (button is not null)
        {
            model.Id = button.Id;
            model.Label = button.Label;
            model.Payload = button.Payload;
            // EffectivePayload uses the same blank-payload fallback to the label as the drift
            // check, but without trimming.
            model.EffectivePayload = string.IsNullOrWhiteSpace(button.Payload) ? button.Label : button.Payload;
            // Stored synonyms JSON is turned into editable text by FlowButtonSynonyms.
            model.Synonyms = FlowButtonSynonyms.ToText(button.SynonymsJson);
            model.Description = button.Description;
            model.Active = button.Active;
            model.DisplayOrder = button.DisplayOrder;
        }
        else
        {
            // A new catalog button starts active.
            model.Active = true;
        }

        return Task.FromResult(model);
    }

    /// <summary>
    /// Prepare the re-ask phrase catalog search model.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>A task that returns the populated search model.</returns>
    public Task<ReaskPhraseSearchModel> PrepareReaskPhraseSearchModelAsync(ReaskPhraseSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        // The phrase catalog grid needs no dropdowns, so only the page size is set.
        searchModel.SetGridPageSize();
        return Task.FromResult(searchModel);
    }

    /// <summary>
    /// Prepare the paged re-ask phrase catalog list.
    /// </summary>
    /// <param name="searchModel">Search model.</param>
    /// <returns>A task that returns the populated list model.</returns>
    public async Task<ReaskPhraseListModel> PrepareReaskPhraseListModelAsync(ReaskPhraseSearchModel searchModel)
    {
        ArgumentNullException.ThrowIfNull(searchModel);

        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var phrases = await _reaskPhraseService.GetAllPhrasesAsync(storeId, search: searchModel.SearchText,
            pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);
        // Usage counts are loaded once per store. Phrases that no flow uses get 0 through
        // GetValueOrDefault.
        var usage = await _libraryUsageService.GetPhraseUsageAsync(storeId);

        return await new ReaskPhraseListModel().PrepareToGridAsync(searchModel, phrases, () =>
        {
            return phrases.SelectAwait(async phrase =>
            {
                // Rows use the same mapping as the edit form, and the usage count is added after
                // it.
                var phraseModel = await PrepareReaskPhraseModelAsync(new ReaskPhraseModel(), phrase);
                phraseModel.InUseCount = usage.GetValueOrDefault(phrase.Id);

                return phraseModel;
            });
        });
    }

    /// <summary>
    /// Prepare a re-ask phrase catalog model.
    /// </summary>
    /// <param name="model">Model to populate.</param>
    /// <param name="phrase">Phrase entity (null when preparing a new model).</param>
    /// <returns>A task that returns the populated model.</returns>
    public Task<ReaskPhraseModel> PrepareReaskPhraseModelAsync(ReaskPhraseModel model, InstagramFlowReaskPhrase phrase)
    {
        ArgumentNullException.ThrowIfNull(model);

        if (phrase is not null)
        {
            model.Id = phrase.Id;
            model.Text = phrase.Text;
            model.Description = phrase.Description;
            model.Active = phrase.Active;
            model.DisplayOrder = phrase.DisplayOrder;
        }
        else
        {
            // A new re-ask phrase starts active.
            model.Active = true;
        }

        return Task.FromResult(model);
    }
}

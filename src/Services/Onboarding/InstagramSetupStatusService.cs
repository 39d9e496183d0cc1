/*
 * Builds the onboarding checklist for one store scope from the plugin settings, the active
 * accounts, their tokens, the keywords and the flow templates. The steps form a chain: app
 * credentials, account, token, keyword, then the optional flow. Each step after the first is
 * marked blocked while the step before it is not completed. The method only reads state and
 * changes nothing.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services.Onboarding;
public class InstagramSetupStatusService : IInstagramSetupStatusService {
	private readonly IFlowTemplateService _flowTemplateService; private readonly IInstagramAccountService _accountService; private readonly IInstagramKeywordService _keywordService; private readonly IInstagramTokenService _tokenService; private readonly Nop.Services.Configuration.ISettingService _settingService;
	public InstagramSetupStatusService(IFlowTemplateService flowTemplateService, IInstagramAccountService accountService, IInstagramKeywordService keywordService, IInstagramTokenService tokenService, Nop.Services.Configuration.ISettingService settingService) { _flowTemplateService = flowTemplateService; _accountService = accountService; _keywordService = keywordService; _tokenService = tokenService; _settingService = settingService; }
	public async Task<InstagramSetupStatus> GetSetupStatusAsync(int storeId) {
		InstagramSetupStatus status = new(); InstagramAutomationSettings settings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>(storeId);
		// The app step needs all three values present, and a value that is only whitespace counts
		// as missing.
		status.MetaApp.Completed = !string.IsNullOrWhiteSpace(settings.MetaAppId) && !string.IsNullOrWhiteSpace(settings.MetaAppSecretEncrypted) && !string.IsNullOrWhiteSpace(settings.WebhookVerifyTokenEncrypted);
		IList<Nop.Plugin.Misc.InstagramAutomation.Domain.SocialAccount> accounts = await _accountService.GetActiveAccountsAsync(storeId);
		status.Account.Completed = accounts.Any(); status.Account.Blocked = !status.MetaApp.Completed;
		bool hasValidToken = false;
		// A token counts as valid if it has an encrypted access token and either no expiry or an
		// expiry later than now. The loop stops at the first account that has such a token, so a
		// token that expired a second ago leaves the step incomplete.
		foreach (Nop.Plugin.Misc.InstagramAutomation.Domain.SocialAccount account in accounts) { Nop.Plugin.Misc.InstagramAutomation.Domain.SocialToken token = await _tokenService.GetTokenByAccountIdAsync(account.Id); if (token != null && !string.IsNullOrEmpty(token.AccessTokenEncrypted) && (!token.ExpiresAtUtc.HasValue || token.ExpiresAtUtc.Value > DateTime.UtcNow)) { hasValidToken = true; break; } }
		status.Token.Completed = hasValidToken; status.Token.Blocked = !status.Account.Completed;
		// A one-item page is enough here because only TotalCount is read.
		Nop.Core.IPagedList<Nop.Plugin.Misc.InstagramAutomation.Domain.InstagramKeyword> anyKeywordList = await _keywordService.SearchKeywordsAsync(storeId, null, null, null, true, 0, 1);
		status.Keyword.Completed = anyKeywordList.TotalCount > 0; status.Keyword.Blocked = !status.Token.Completed;
		// This second search loads every matching keyword, with int.MaxValue as the page size, so
		// their flow JSON can be inspected.
		Nop.Core.IPagedList<Nop.Plugin.Misc.InstagramAutomation.Domain.InstagramKeyword> keywordList = await _keywordService.SearchKeywordsAsync(storeId, null, null, null, true, 0, int.MaxValue);
		bool anyKeywordFlow = keywordList.Any(keyword => !string.IsNullOrWhiteSpace(keyword.DmFlowJson));
		Nop.Core.IPagedList<Nop.Plugin.Misc.InstagramAutomation.Domain.InstagramFlowTemplate> templateList = await _flowTemplateService.SearchTemplatesAsync(storeId, null, true, 0, 1);
		status.Flow.Optional = true; status.Flow.Completed = anyKeywordFlow || templateList.TotalCount > 0; status.Flow.Blocked = !status.Keyword.Completed;
		status.AutomationEnabled = settings.TaskMasterEnabled;
		return status;
	}
}

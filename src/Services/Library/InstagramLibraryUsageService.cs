using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Library;

/// <summary>
/// Computes how many keyword flows and templates reference each library button and phrase.
///
/// The flows are read through the same <see cref="IFlowDefinitionParser"/> used elsewhere,
/// so the usage count agrees with what the parser recognises.
/// </summary>
public class InstagramLibraryUsageService : IInstagramLibraryUsageService
{
    /// <summary>
    /// Counts map a library id to the number of flows and templates that reference it.
    /// </summary>
    private sealed class UsageTally
    {
        public Dictionary<int, int> Buttons { get; } = new();

        public Dictionary<int, int> Phrases { get; } = new();
    }

    private readonly IFlowDefinitionParser _flowParser;
    private readonly IFlowTemplateService _flowTemplateService;
    private readonly IInstagramKeywordService _keywordService;

    // The tally is cached per store for the lifetime of this instance.
    private readonly Dictionary<int, UsageTally> _cache = new();

    public InstagramLibraryUsageService(IFlowDefinitionParser flowParser,
        IFlowTemplateService flowTemplateService,
        IInstagramKeywordService keywordService)
    {
        _flowParser = flowParser;
        _flowTemplateService = flowTemplateService;
        _keywordService = keywordService;
    }

    public async Task<IReadOnlyDictionary<int, int>> GetButtonUsageAsync(int storeId)
    {
        return (await GetTallyAsync(storeId)).Buttons;
    }

    public async Task<IReadOnlyDictionary<int, int>> GetPhraseUsageAsync(int storeId)
    {
        return (await GetTallyAsync(storeId)).Phrases;
    }

    private async Task<UsageTally> GetTallyAsync(int storeId)
    {
        if (_cache.TryGetValue(storeId, out var cached))
            return cached;

        var tally = new UsageTally();

        // Page size int.MaxValue at page 0 reads every keyword in one page so the count covers all
        // of them.
        foreach (var keyword in await _keywordService.SearchKeywordsAsync(storeId, null, null, null, false, 0, int.MaxValue))
            Accumulate(tally, keyword.DmFlowJson);

        foreach (var template in await _flowTemplateService.SearchTemplatesAsync(storeId, null, false, 0, int.MaxValue))
            Accumulate(tally, template.FlowJson);

        _cache[storeId] = tally;

        return tally;
    }

    private void Accumulate(UsageTally tally, string flowJson)
    {
        // Unparseable or empty flow JSON is expected to give null or no steps and then contributes
        // nothing.
        var flow = _flowParser.Parse(flowJson);
        if (flow?.Steps == null)
            return;

        var buttonIds = new HashSet<int>();
        var phraseIds = new HashSet<int>();

        foreach (var step in flow.Steps)
        {
            var transitions = step.Transitions ?? new List<FlowTransition>();

            foreach (var transition in transitions)
                if (transition.CatalogButtonId is > 0)
                    buttonIds.Add(transition.CatalogButtonId.Value);

            var attempts = step.Reask?.Attempts;
            if (attempts == null)
                continue;

            foreach (var attempt in attempts)
                if (attempt.PhraseId is > 0)
                    phraseIds.Add(attempt.PhraseId.Value);
        }

        // A flow that reaches the same button from several steps still references it once.
        foreach (var id in buttonIds)
            tally.Buttons[id] = tally.Buttons.GetValueOrDefault(id) + 1;

        // Phrases follow the same rule: one count per flow no matter how many reask attempts use
        // the phrase.
        foreach (var id in phraseIds)
            tally.Phrases[id] = tally.Phrases.GetValueOrDefault(id) + 1;
    }
}

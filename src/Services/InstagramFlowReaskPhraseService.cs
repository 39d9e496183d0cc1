/*
 * Stores and lists reask phrase records through one repository. Listing filters by store, active
 * flag and search text, then orders by display order, text and id before paging. Writes reject a
 * null phrase before it reaches the repository.
 */
using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public class InstagramFlowReaskPhraseService : IInstagramFlowReaskPhraseService
{
    private readonly IRepository<InstagramFlowReaskPhrase> _phraseRepository;

    public InstagramFlowReaskPhraseService(IRepository<InstagramFlowReaskPhrase> phraseRepository)
    {
        _phraseRepository = phraseRepository;
    }

    public async Task<InstagramFlowReaskPhrase> GetPhraseByIdAsync(int phraseId)
    {
        // The cache-key callback yields null, so this read builds no key.
        return await _phraseRepository.GetByIdAsync(phraseId, cache => default);
    }

    public async Task<IPagedList<InstagramFlowReaskPhrase>> GetAllPhrasesAsync(int storeId = 0, bool? activeOnly = null,
        string search = null, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _phraseRepository.Table;

        // With store 5, phrases of store 5 and shared ones with StoreId 0 are returned; store 0
        // returns the phrases of every store.
        if (storeId > 0)
            query = query.Where(phrase => phrase.StoreId == storeId || phrase.StoreId == 0);

        // activeOnly false behaves like null, and nothing is filtered.
        if (activeOnly == true)
            query = query.Where(phrase => phrase.Active);

        if (!string.IsNullOrWhiteSpace(search))
            query = query.Where(phrase => phrase.Text.Contains(search) || (phrase.Description != null && phrase.Description.Contains(search)));

        query = query.OrderBy(phrase => phrase.DisplayOrder).ThenBy(phrase => phrase.Text).ThenBy(phrase => phrase.Id);

        // The default page size of int.MaxValue returns all matches on page 0.
        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    public async Task InsertPhraseAsync(InstagramFlowReaskPhrase phrase)
    {
        ArgumentNullException.ThrowIfNull(phrase);
        await _phraseRepository.InsertAsync(phrase);
    }

    public async Task UpdatePhraseAsync(InstagramFlowReaskPhrase phrase)
    {
        ArgumentNullException.ThrowIfNull(phrase);
        await _phraseRepository.UpdateAsync(phrase);
    }

    public async Task DeletePhraseAsync(InstagramFlowReaskPhrase phrase)
    {
        ArgumentNullException.ThrowIfNull(phrase);
        await _phraseRepository.DeleteAsync(phrase);
    }
}

/*
 * Create, read, update and delete for flow re-ask phrases, plus a paged listing filtered by store,
 * active flag and search text.
 */
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramFlowReaskPhraseService
{
    Task<InstagramFlowReaskPhrase> GetPhraseByIdAsync(int phraseId);

    /// <summary>
    /// activeOnly is a nullable flag, and the default pageSize of int.MaxValue returns the whole
    /// listing as one page.
    /// </summary>
    Task<IPagedList<InstagramFlowReaskPhrase>> GetAllPhrasesAsync(
        int storeId = 0,
        bool? activeOnly = null,
        string search = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue);

    Task InsertPhraseAsync(InstagramFlowReaskPhrase phrase);

    Task UpdatePhraseAsync(InstagramFlowReaskPhrase phrase);

    Task DeletePhraseAsync(InstagramFlowReaskPhrase phrase);
}

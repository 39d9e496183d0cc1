/*
 * Stores and lists flow button records through one repository and does no caching of its own. The
 * list method narrows by store, active flag and text, then orders and pages the result. The write
 * methods reject null before passing the entity on.
 */
using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public class InstagramFlowButtonService : IInstagramFlowButtonService
{
    private readonly IRepository<InstagramFlowButton> _buttonRepository;

    public InstagramFlowButtonService(IRepository<InstagramFlowButton> buttonRepository)
    {
        _buttonRepository = buttonRepository;
    }

    public async Task<InstagramFlowButton> GetButtonByIdAsync(int buttonId)
    {
        // The key callback returns default, which for the CacheKey class is null, so no cache key
        // is built for this lookup.
        return await _buttonRepository.GetByIdAsync(buttonId, cache => default);
    }

    public async Task<IPagedList<InstagramFlowButton>> GetAllButtonsAsync(int storeId = 0, bool? activeOnly = null,
        string search = null, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _buttonRepository.Table;

        // A positive store id keeps that store's buttons plus those with StoreId 0, which are
        // shared by all stores; zero or less applies no store filter.
        if (storeId > 0)
            query = query.Where(button => button.StoreId == storeId || button.StoreId == 0);

        // Only true filters here; false and null both leave inactive buttons in.
        if (activeOnly == true)
            query = query.Where(button => button.Active);

        if (!string.IsNullOrWhiteSpace(search))
            query = query.Where(button => button.Label.Contains(search) || (button.Description != null && button.Description.Contains(search)));

        // Id breaks ties on equal order and label, so paging returns a stable sequence.
        query = query.OrderBy(button => button.DisplayOrder).ThenBy(button => button.Label).ThenBy(button => button.Id);

        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    public async Task InsertButtonAsync(InstagramFlowButton button)
    {
        ArgumentNullException.ThrowIfNull(button);
        await _buttonRepository.InsertAsync(button);
    }

    public async Task UpdateButtonAsync(InstagramFlowButton button)
    {
        ArgumentNullException.ThrowIfNull(button);
        await _buttonRepository.UpdateAsync(button);
    }

    public async Task DeleteButtonAsync(InstagramFlowButton button)
    {
        ArgumentNullException.ThrowIfNull(button);
        await _buttonRepository.DeleteAsync(button);
    }
}

using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <summary>
/// Provides the methods for managing the reusable templates of keyword flows.
/// </summary>
public class FlowTemplateService : IFlowTemplateService
{
    #region Fields

    private readonly IRepository<InstagramFlowTemplate> _templateRepository;

    #endregion

    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    public FlowTemplateService(IRepository<InstagramFlowTemplate> templateRepository)
    {
        _templateRepository = templateRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets a template by identifier.
    /// </summary>
    public async Task<InstagramFlowTemplate> GetTemplateByIdAsync(int templateId)
    {
        return await _templateRepository.GetByIdAsync(templateId);
    }

    /// <summary>
    /// Gets a paged list of templates.
    /// </summary>
    public async Task<IPagedList<InstagramFlowTemplate>> SearchTemplatesAsync(int storeId = 0,
        string name = null, bool activeOnly = false, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        var query = _templateRepository.Table;

        // A store id of 0 or less skips the store filter and returns templates of every store; a
        // positive id returns that store's templates plus the shared ones with StoreId 0.
        if (storeId > 0)
            query = query.Where(template => template.StoreId == storeId || template.StoreId == 0);

        // Blank or whitespace-only names apply no filter rather than matching everything by an
        // empty substring.
        if (!string.IsNullOrWhiteSpace(name))
            query = query.Where(template => template.Name.Contains(name));

        if (activeOnly)
            query = query.Where(template => template.Active);

        // Id breaks ties between equal names so that paging stays stable and no row repeats or is
        // skipped across pages.
        query = query.OrderBy(template => template.Name).ThenBy(template => template.Id);

        // The default pageSize of int.MaxValue returns every match as a single page.
        return await query.ToPagedListAsync(pageIndex, pageSize);
    }

    /// <summary>
    /// Gets the active templates available for a store.
    /// </summary>
    public async Task<IList<InstagramFlowTemplate>> GetActiveTemplatesAsync(int storeId)
    {
        // Unlike the search, storeId 0 here matches only the shared templates, because the store
        // condition is always applied.
        return await _templateRepository.Table
            .Where(template => (template.StoreId == storeId || template.StoreId == 0) && template.Active)
            .OrderBy(template => template.Name)
            .ToListAsync();
    }

    /// <summary>
    /// Inserts a template.
    /// </summary>
    public async Task InsertTemplateAsync(InstagramFlowTemplate template)
    {
        ArgumentNullException.ThrowIfNull(template);

        await _templateRepository.InsertAsync(template);
    }

    /// <summary>
    /// Updates a template.
    /// </summary>
    public async Task UpdateTemplateAsync(InstagramFlowTemplate template)
    {
        ArgumentNullException.ThrowIfNull(template);

        await _templateRepository.UpdateAsync(template);
    }

    /// <summary>
    /// Deletes a template.
    /// </summary>
    public async Task DeleteTemplateAsync(InstagramFlowTemplate template)
    {
        ArgumentNullException.ThrowIfNull(template);

        await _templateRepository.DeleteAsync(template);
    }

    #endregion
}

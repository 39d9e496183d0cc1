using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

/// <summary>
/// Provides the methods for managing the reusable templates of keyword flows.
/// </summary>
public partial interface IFlowTemplateService
{
    /// <summary>
    /// Gets a template by identifier.
    /// </summary>
    Task<InstagramFlowTemplate> GetTemplateByIdAsync(int templateId);

    /// <summary>
    /// Gets a paged list of templates.
    /// </summary>
    Task<IPagedList<InstagramFlowTemplate>> SearchTemplatesAsync(int storeId = 0, string name = null,
        bool activeOnly = false, int pageIndex = 0, int pageSize = int.MaxValue);

    /// <summary>
    /// Gets the active templates available for a store (the store's own plus the shared ones).
    /// </summary>
    Task<IList<InstagramFlowTemplate>> GetActiveTemplatesAsync(int storeId);

    /// <summary>
    /// Inserts a template.
    /// </summary>
    Task InsertTemplateAsync(InstagramFlowTemplate template);

    /// <summary>
    /// Updates a template.
    /// </summary>
    Task UpdateTemplateAsync(InstagramFlowTemplate template);

    /// <summary>
    /// Deletes a template.
    /// </summary>
    Task DeleteTemplateAsync(InstagramFlowTemplate template);
}

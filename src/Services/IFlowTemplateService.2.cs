using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IFlowTemplateService
{
    Task<InstagramFlowTemplate> GetTemplateByIdAsync(int templateId);

    /// <summary>
    /// Defaults return every template across stores in a single page.
    /// </summary>
    Task<IPagedList<InstagramFlowTemplate>> SearchTemplatesAsync(
        int storeId = 0,
        string name = null,
        bool activeOnly = false,
        int pageIndex = 0,
        int pageSize = int.MaxValue);

    /// <summary>
    /// Only active templates of the given store.
    /// </summary>
    Task<IList<InstagramFlowTemplate>> GetActiveTemplatesAsync(int storeId);

    Task InsertTemplateAsync(InstagramFlowTemplate template);

    Task UpdateTemplateAsync(InstagramFlowTemplate template);

    Task DeleteTemplateAsync(InstagramFlowTemplate template);
}

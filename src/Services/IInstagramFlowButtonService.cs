/*
 * Create, read, update and delete for flow buttons, plus a paged listing filtered by store, active
 * flag and search text.
 */
using Nop.Core;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services;

public interface IInstagramFlowButtonService
{
    Task<InstagramFlowButton> GetButtonByIdAsync(int buttonId);

    /// <summary>
    /// activeOnly is a nullable flag, and the default pageSize of int.MaxValue returns the listing
    /// as a single page.
    /// </summary>
    Task<IPagedList<InstagramFlowButton>> GetAllButtonsAsync(
        int storeId = 0,
        bool? activeOnly = null,
        string search = null,
        int pageIndex = 0,
        int pageSize = int.MaxValue);

    Task InsertButtonAsync(InstagramFlowButton button);

    Task UpdateButtonAsync(InstagramFlowButton button);

    Task DeleteButtonAsync(InstagramFlowButton button);
}

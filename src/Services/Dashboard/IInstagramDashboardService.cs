using Nop.Plugin.Misc.InstagramAutomation.Models.Dashboard;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Dashboard;

/// <summary>
/// Builds the dashboard snapshot for one store.
/// </summary>
public interface IInstagramDashboardService
{
    /// <summary>
    /// Builds the dashboard snapshot for the store.
    /// </summary>
    Task<DashboardModel> PrepareDashboardModelAsync(int storeId);
}

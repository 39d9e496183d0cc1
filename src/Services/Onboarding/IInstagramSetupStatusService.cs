/*
 * Declares fetching the Instagram setup status for a single store.
 */
using System.Threading.Tasks;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Onboarding;

public interface IInstagramSetupStatusService
{
    Task<InstagramSetupStatus> GetSetupStatusAsync(int storeId);
}

/*
 * Declares per-store usage lookups for buttons and phrases. Each is returned as a read-only map
 * from an integer key to an integer.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Library;

public interface IInstagramLibraryUsageService
{
    Task<IReadOnlyDictionary<int, int>> GetButtonUsageAsync(int storeId);

    Task<IReadOnlyDictionary<int, int>> GetPhraseUsageAsync(int storeId);
}

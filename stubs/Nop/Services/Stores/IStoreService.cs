// Stand-in for nopCommerce's Nop.Services: the store service interface.
using Nop.Core.Domain.Stores;

namespace Nop.Services.Stores;

public interface IStoreService
{
    Task<Store> GetStoreByIdAsync(int storeId);

    Task<IList<Store>> GetAllStoresAsync();
}

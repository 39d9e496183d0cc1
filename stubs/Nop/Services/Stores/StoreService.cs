// Stand-in for nopCommerce's Nop.Services: the store service, on the Store table.
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Services.Stores;

public class StoreService : IStoreService
{
    private readonly IRepository<Store> _storeRepository;

    public StoreService(IRepository<Store> storeRepository)
    {
        _storeRepository = storeRepository;
    }

    public Task<Store> GetStoreByIdAsync(int storeId) => _storeRepository.GetByIdAsync(storeId);

    public async Task<IList<Store>> GetAllStoresAsync()
    {
        // Sorted by Id only; nopCommerce's GetAllStoresAsync sorts by display order first, then by
        // Id.
        return await _storeRepository.Table.OrderBy(store => store.Id).ToListAsync();
    }
}

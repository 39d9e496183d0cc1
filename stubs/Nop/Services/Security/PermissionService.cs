// Stand-in for nopCommerce's Nop.Services: the permission service, on the PermissionRecord and role mapping tables.
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Security;
using Nop.Data;

namespace Nop.Services.Security;

/// <summary>
/// Every user of the stand-in is the store's administrator, so a permission is granted when it is
/// stored and mapped to the Administrators role.
/// </summary>
public class PermissionService : IPermissionService
{
    private readonly IEnumerable<IPermissionConfigManager> _configManagers;
    private readonly IRepository<PermissionRecordRoleMapping> _mappingRepository;
    private readonly IRepository<PermissionRecord> _permissionRepository;

    public PermissionService(IEnumerable<IPermissionConfigManager> configManagers,
        IRepository<PermissionRecordRoleMapping> mappingRepository, IRepository<PermissionRecord> permissionRepository)
    {
        _configManagers = configManagers;
        _mappingRepository = mappingRepository;
        _permissionRepository = permissionRepository;
    }

    public async Task<bool> AuthorizeAsync(string permissionSystemName)
    {
        var permission = await GetPermissionAsync(permissionSystemName);
        if (permission == null)
            return false;

        // The answer is read from the mapping table on every call, with no cache, unlike
        // nopCommerce, which caches it per customer role; so a mapping added or removed here takes
        // effect at once.
        return await _mappingRepository.Table.AnyAsync(mapping => mapping.PermissionRecordId == permission.Id
            && mapping.RoleName == NopCustomerDefaults.AdministratorsRoleName);
    }

    public async Task InsertPermissionsAsync()
    {
        foreach (var config in _configManagers.SelectMany(manager => manager.AllConfigs))
        {
            if (await GetPermissionAsync(config.SystemName) != null)
                continue;

            var permission = new PermissionRecord { Name = config.Name, SystemName = config.SystemName, Category = config.Category };
            await _permissionRepository.InsertAsync(permission);

            foreach (var role in config.DefaultCustomerRoles.Distinct())
                await _mappingRepository.InsertAsync(new PermissionRecordRoleMapping { PermissionRecordId = permission.Id, RoleName = role });
        }
    }

    public async Task DeletePermissionAsync(string permissionSystemName)
    {
        var permission = await GetPermissionAsync(permissionSystemName);
        if (permission == null)
            return;

        await _mappingRepository.DeleteAsync(mapping => mapping.PermissionRecordId == permission.Id);
        await _permissionRepository.DeleteAsync(permission);
    }

    private Task<PermissionRecord> GetPermissionAsync(string systemName)
    {
        if (string.IsNullOrWhiteSpace(systemName))
            return Task.FromResult<PermissionRecord>(null);

        return _permissionRepository.Table.FirstOrDefaultAsync(permission => permission.SystemName == systemName);
    }
}

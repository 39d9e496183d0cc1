// Stand-in for nopCommerce's Nop.Services: the permission and encryption contracts.
namespace Nop.Services.Security;

/// <summary>
/// A permission a plugin declares, granted by default to the listed customer roles.
/// </summary>
public class PermissionConfig
{
    public PermissionConfig(string name, string systemName, string category, params string[] defaultCustomerRoles)
    {
        Name = name;
        SystemName = systemName;
        Category = category;
        DefaultCustomerRoles = defaultCustomerRoles?.ToList() ?? [];
    }

    public string Name { get; }

    public string SystemName { get; }

    public string Category { get; }

    /// <summary>
    /// Gets the system names of the customer roles granted the permission on installation.
    /// </summary>
    public IList<string> DefaultCustomerRoles { get; }
}

/// <summary>
/// Declares the permissions of a plugin.
/// </summary>
public interface IPermissionConfigManager
{
    IList<PermissionConfig> AllConfigs { get; }
}

public interface IPermissionService
{
    /// <summary>
    /// Gets whether the current customer has the permission.
    /// </summary>
    Task<bool> AuthorizeAsync(string permissionSystemName);

    /// <summary>
    /// Inserts the permissions declared by every IPermissionConfigManager that are not stored yet.
    /// </summary>
    Task InsertPermissionsAsync();

    Task DeletePermissionAsync(string permissionSystemName);
}

public interface IEncryptionService
{
    /// <param name="encryptionPrivateKey">The key; empty to use the platform's key.</param>
    string EncryptText(string plainText, string encryptionPrivateKey = "");

    /// <inheritdoc cref="EncryptText"/>
    string DecryptText(string cipherText, string encryptionPrivateKey = "");
}

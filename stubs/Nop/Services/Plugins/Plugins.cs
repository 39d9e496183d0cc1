// Stand-in for nopCommerce's Nop.Services: the plugin contracts, the plugin base class and the plugin manager interface.
namespace Nop.Services.Plugins;

public interface IPlugin
{
    /// <summary>
    /// Gets the URL of the plugin's configuration page, or null when it has none.
    /// </summary>
    string GetConfigurationPageUrl();

    Task InstallAsync();

    Task UninstallAsync();

    /// <summary>
    /// Updates the plugin from the installed version to the version of the deployed code.
    /// </summary>
    Task UpdateAsync(string currentVersion, string targetVersion);
}

/// <summary>
/// A plugin of the "Misc" group.
/// </summary>
public interface IMiscPlugin : IPlugin
{
}

/// <summary>
/// Base class of plugins: nothing to configure, install, uninstall or update by default.
/// </summary>
public abstract class BasePlugin : IPlugin
{
    public virtual string GetConfigurationPageUrl() => null;

    public virtual Task InstallAsync() => Task.CompletedTask;

    public virtual Task UninstallAsync() => Task.CompletedTask;

    public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
}

/// <summary>
/// Loads the installed plugins of type <typeparamref name="TPlugin"/>.
/// </summary>
public interface IPluginManager<TPlugin> where TPlugin : class, IPlugin
{
    /// <summary>
    /// Gets the installed plugin with the given system name, or null.
    /// </summary>
    /// <param name="storeId">Store the plugin must be available in; 0 for any.</param>
    Task<TPlugin> LoadPluginBySystemNameAsync(string systemName, int storeId = 0);
}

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
/// Base class of plugins: nothing to configure. Installing, updating and uninstalling record the
/// plugin's state in its descriptor's <see cref="PluginDescriptor.InstalledPlugins"/>.
/// </summary>
public abstract class BasePlugin : IPlugin
{
    /// <summary>
    /// Gets or sets the plugin's descriptor; set by whoever creates the plugin (see
    /// <see cref="PluginDescriptor.CreateInstance"/>). Without one nothing is recorded.
    /// </summary>
    public virtual PluginDescriptor PluginDescriptor { get; set; }

    public virtual string GetConfigurationPageUrl() => null;

    /// <summary>
    /// Records the plugin as installed at its descriptor's version.
    /// </summary>
    public virtual Task InstallAsync()
    {
        PluginDescriptor?.InstalledPlugins?.SetInstalled(PluginDescriptor.SystemName, PluginDescriptor.Version);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Records the plugin as no longer installed.
    /// </summary>
    public virtual Task UninstallAsync()
    {
        PluginDescriptor?.InstalledPlugins?.Remove(PluginDescriptor.SystemName);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Records the plugin as installed at <paramref name="targetVersion"/>.
    /// </summary>
    public virtual Task UpdateAsync(string currentVersion, string targetVersion)
    {
        PluginDescriptor?.InstalledPlugins?.SetInstalled(PluginDescriptor.SystemName, targetVersion);

        return Task.CompletedTask;
    }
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

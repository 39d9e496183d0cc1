// Stand-in for nopCommerce's Nop.Services: the plugin manager.
namespace Nop.Services.Plugins;

/// <summary>
/// Finds plugins among the <see cref="PluginDescriptor"/>s registered in DI (the host registers one
/// per plugin it loads) and creates the installed ones.
/// </summary>
public class PluginManager<TPlugin> : IPluginManager<TPlugin> where TPlugin : class, IPlugin
{
    private readonly IEnumerable<PluginDescriptor> _descriptors;
    private readonly InstalledPlugins _installedPlugins;
    private readonly IServiceProvider _services;

    public PluginManager(IEnumerable<PluginDescriptor> descriptors, InstalledPlugins installedPlugins, IServiceProvider services)
    {
        _descriptors = descriptors;
        _installedPlugins = installedPlugins;
        _services = services;
    }

    public Task<TPlugin> LoadPluginBySystemNameAsync(string systemName, int storeId = 0)
    {
        var descriptor = _descriptors.FirstOrDefault(descriptor =>
            string.Equals(descriptor.SystemName, systemName, StringComparison.OrdinalIgnoreCase));

        if (descriptor?.PluginType == null || _installedPlugins.GetInstalledVersion(descriptor.SystemName) == null)
            return Task.FromResult<TPlugin>(null);

        return Task.FromResult(descriptor.CreateInstance(_services) as TPlugin);
    }
}

// Stand-in for nopCommerce's Nop.Services: the plugin descriptor and the file-backed record of installed plugins.
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Services.Plugins;

/// <summary>
/// Describes a plugin; the data properties are those of its plugin.json.
/// </summary>
public class PluginDescriptor
{
    public string Group { get; set; }

    public string FriendlyName { get; set; }

    public string SystemName { get; set; }

    public string Version { get; set; }

    public IList<string> SupportedVersions { get; set; } = [];

    public string Author { get; set; }

    public int DisplayOrder { get; set; }

    /// <summary>
    /// Gets or sets the file name of the plugin's assembly.
    /// </summary>
    public string FileName { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the plugin class, an <see cref="IPlugin"/>.
    /// </summary>
    [JsonIgnore]
    public Type PluginType { get; set; }

    /// <summary>
    /// Gets or sets the record that the plugin's install, update and uninstall are written to.
    /// </summary>
    [JsonIgnore]
    public InstalledPlugins InstalledPlugins { get; set; }

    /// <summary>
    /// Creates the plugin with its services from <paramref name="services"/> and attaches this
    /// descriptor to it, with the provider's <see cref="Plugins.InstalledPlugins"/> when none is set.
    /// </summary>
    public IPlugin CreateInstance(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);

        InstalledPlugins ??= services.GetService<InstalledPlugins>();
        var plugin = (IPlugin)ActivatorUtilities.CreateInstance(services, PluginType
            ?? throw new InvalidOperationException($"Plugin '{SystemName}' has no plugin type."));

        if (plugin is BasePlugin basePlugin)
            basePlugin.PluginDescriptor = this;

        return plugin;
    }
}

/// <summary>
/// The installed plugins and their versions, kept as a JSON object { systemName: version } in a file.
/// </summary>
public class InstalledPlugins
{
    private readonly object _lock = new();

    public InstalledPlugins(string filePath)
    {
        ArgumentException.ThrowIfNullOrEmpty(filePath);

        FilePath = filePath;
    }

    public string FilePath { get; }

    /// <summary>
    /// Gets the installed version of the plugin ("" when it has none), or null when it is not installed.
    /// </summary>
    public string GetInstalledVersion(string systemName)
    {
        lock (_lock)
            return Read().GetValueOrDefault(systemName);
    }

    public void SetInstalled(string systemName, string version)
    {
        lock (_lock)
        {
            var plugins = Read();
            plugins[systemName] = version ?? string.Empty;
            Write(plugins);
        }
    }

    public void Remove(string systemName)
    {
        lock (_lock)
        {
            var plugins = Read();
            if (plugins.Remove(systemName))
                Write(plugins);
        }
    }

    private Dictionary<string, string> Read()
    {
        var plugins = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : null;

        return new Dictionary<string, string>(plugins ?? [], StringComparer.OrdinalIgnoreCase);
    }

    private void Write(Dictionary<string, string> plugins)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(FilePath));
        Directory.CreateDirectory(directory!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(plugins, new JsonSerializerOptions { WriteIndented = true }));
    }
}

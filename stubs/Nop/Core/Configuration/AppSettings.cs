// Stand-in for nopCommerce's Nop.Core: the application configuration root, its common section and the settings marker.
namespace Nop.Core.Configuration;

/// <summary>
/// Marker of a settings class stored through the setting service.
/// </summary>
public interface ISettings
{
}

/// <summary>
/// The application configuration: one object per configuration section type.
/// </summary>
public class AppSettings
{
    private readonly Dictionary<Type, object> _configurations;

    public AppSettings(IEnumerable<object> configurations = null)
    {
        _configurations = (configurations ?? []).Where(config => config != null)
            .ToDictionary(config => config.GetType());
    }

    /// <summary>
    /// Gets the configuration section of the given type; a default one is created and kept when absent.
    /// </summary>
    public TConfig Get<TConfig>() where TConfig : class, new()
    {
        lock (_configurations)
        {
            if (!_configurations.TryGetValue(typeof(TConfig), out var config))
                _configurations[typeof(TConfig)] = config = new TConfig();

            return (TConfig)config;
        }
    }
}

/// <summary>
/// Common configuration section.
/// </summary>
public class CommonConfig
{
    /// <summary>
    /// Gets or sets the number of requests the platform's global rate limiter permits per window;
    /// 0 or less means the platform does not limit requests.
    /// </summary>
    public int PermitLimit { get; set; }
}

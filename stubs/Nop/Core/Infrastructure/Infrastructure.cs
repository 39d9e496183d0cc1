// Stand-in for nopCommerce's Nop.Core: the startup contract of plugins and the singleton holder.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Core.Infrastructure;

/// <summary>
/// Registers services and middleware at application startup.
/// </summary>
public interface INopStartup
{
    void ConfigureServices(IServiceCollection services, IConfiguration configuration);

    void Configure(IApplicationBuilder application);

    /// <summary>
    /// Gets the order in which the startups are run (lower first).
    /// </summary>
    int Order { get; }
}

/// <summary>
/// Holds one application-wide instance of <typeparamref name="T"/>.
/// </summary>
public static class Singleton<T> where T : class
{
    private static T _instance;

    public static T Instance
    {
        get => Volatile.Read(ref _instance);
        set => Volatile.Write(ref _instance, value);
    }
}

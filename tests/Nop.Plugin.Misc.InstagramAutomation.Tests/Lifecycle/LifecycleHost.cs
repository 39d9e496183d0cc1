/*
 * Builds a service provider from AddNopStandIn plus the plugin's own startup registration, pointed
 * at a SQLite file in a unique temporary directory. The constructor is private so that CreateAsync
 * always creates the schema before a test receives the host. Tests then call InstallAsync,
 * UpdateAsync or RunAsync, and each call runs in a new scope with a new plugin instance. Results
 * are inspected with raw SQL through Execute, Scalar and Count. Dispose releases the provider and
 * the pooled SQLite connections before deleting the directory with the database in it.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Services.Plugins;
using Nop.Services.Security;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Lifecycle;

/// <summary>
/// The stand-in and the plugin joined as the host joins them, on a fresh SQLite file.
/// </summary>
public sealed class LifecycleHost : IDisposable
{
    /// <summary>
    /// The "N" Guid format gives 32 hex digits without hyphens, so every host gets its own
    /// directory and database and hosts never share files.
    /// </summary>
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "nop-lifecycle-" + Guid.NewGuid().ToString("N"));

    private LifecycleHost()
    {
        Directory.CreateDirectory(_directory);
        ConnectionString = $"Data Source={Path.Combine(_directory, "nop.db")}";
        // Singleton<AppSettings> is process-wide, so each new host replaces it with a default
        // instance before registering services.
        Singleton<AppSettings>.Instance = new AppSettings();

        var services = new ServiceCollection();
        services.AddNopStandIn(new NopStandInOptions
        {
            ConnectionString = ConnectionString,
            StoreUrl = "https://127.0.0.1:5443/",
            PluginsFilePath = Path.Combine(_directory, "plugins.json")
        });
        // Runs the plugin's own startup registration with an empty configuration, after the base
        // services so it is applied on top of them.
        new PluginNopStartup().ConfigureServices(services, new ConfigurationBuilder().Build());
        services.AddSingleton<IPermissionConfigManager, InstagramPermissionConfigManager>();
        // The web environment points both roots at the test output directory and serves no files.
        services.AddSingleton<IWebHostEnvironment, TestWebHostEnvironment>();
        // Registers this very Descriptor instance, so the container hands out the same object
        // whose Version and InstalledPlugins the tests read and change.
        services.AddSingleton(Descriptor);
        Services = services.BuildServiceProvider();
    }

    public string ConnectionString { get; }

    public ServiceProvider Services { get; }

    /// <summary>
    /// Version "1.1" is what install records; UpdateTests sets it to "1.0" before installing and
    /// back to "1.1" before updating.
    /// </summary>
    public PluginDescriptor Descriptor { get; } = new()
    {
        SystemName = InstagramAutomationDefaults.SystemName,
        FriendlyName = "Instagram Automation",
        Group = "Misc",
        Version = "1.1",
        PluginType = typeof(InstagramAutomationPlugin)
    };

    public static async Task<LifecycleHost> CreateAsync()
    {
        var host = new LifecycleHost();
        // The schema is created before the host is returned, so no test can run against an empty
        // file.
        await NopSetup.EnsureDatabaseAsync(host.Services);

        return host;
    }

    /// <summary>
    /// Runs an action on a new plugin instance in a new scope, as the host does for each job.
    /// </summary>
    public async Task RunAsync(Func<InstagramAutomationPlugin, IServiceProvider, Task> action)
    {
        using var scope = Services.CreateScope();
        // The plugin instance is created from the scope's provider, so its services live only as
        // long as this one action.
        await action((InstagramAutomationPlugin)Descriptor.CreateInstance(scope.ServiceProvider), scope.ServiceProvider);
    }

    public Task InstallAsync() => RunAsync((plugin, _) => plugin.InstallAsync());

    /// <summary>
    /// The host's update: the Update migrations, then the plugin's update.
    /// </summary>
    public Task UpdateAsync(string fromVersion) => RunAsync((plugin, services) =>
    {
        // Applies the plugin assembly's Update migrations first, then calls the plugin's update
        // with Descriptor.Version as the target version.
        services.GetRequiredService<IMigrationManager>().ApplyUpMigrations(plugin.GetType().Assembly, MigrationProcessType.Update);
        return plugin.UpdateAsync(fromVersion, Descriptor.Version);
    });

    /// <summary>
    /// Runs SQL on the database and returns the first column of the first row, if any.
    /// </summary>
    public object Execute(string sql)
    {
        // Each call opens and closes its own connection, so no connection stays open between
        // queries and every query sees what earlier calls committed.
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;

        // ExecuteScalar returns null when the query yields no rows; Scalar<string> then returns
        // null, while Convert.ChangeType throws InvalidCastException for a null converted to long.
        return command.ExecuteScalar();
    }

    /// <summary>
    /// SQLite returns COUNT(*) as a 64-bit integer, so Count needs no real conversion; text values
    /// such as "5" pass through Scalar&lt;string&gt; unchanged.
    /// </summary>
    public T Scalar<T>(string sql) => (T)Convert.ChangeType(Execute(sql), typeof(T));

    public long Count(string sql) => Scalar<long>(sql);

    public void Dispose()
    {
        Services.Dispose();
        // Pooled connections would otherwise keep the database file open, and the recursive delete
        // below could then fail.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_directory, true);
    }

    /// <summary>
    /// A minimal development environment whose file providers are NullFileProvider, so nothing is
    /// read from disk through them.
    /// </summary>
    private sealed class TestWebHostEnvironment : IWebHostEnvironment
    {
        public string WebRootPath { get; set; } = AppContext.BaseDirectory;

        public IFileProvider WebRootFileProvider { get; set; } = new NullFileProvider();

        public string ApplicationName { get; set; } = "Nop.Web";

        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();

        public string ContentRootPath { get; set; } = AppContext.BaseDirectory;

        public string EnvironmentName { get; set; } = "Development";
    }
}

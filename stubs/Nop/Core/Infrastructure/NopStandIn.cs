// Stand-in for nopCommerce's Nop.Core and Nop.Web.Framework: the registration of the stand-in's data layer and core services.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework;

namespace Nop.Core.Infrastructure;

public class NopStandInOptions
{
    /// <summary>
    /// Gets or sets the SQLite connection string, e.g. "Data Source=App_Data/nop.db".
    /// </summary>
    public string ConnectionString { get; set; }

    /// <summary>
    /// Gets or sets the URL of the store the setup seeds, e.g. "https://127.0.0.1:5443/".
    /// </summary>
    public string StoreUrl { get; set; }

    /// <summary>
    /// Gets or sets the path of the JSON file recording the installed plugins and their versions.
    /// </summary>
    public string PluginsFilePath { get; set; }
}

public static class NopStandInServiceCollectionExtensions
{
    /// <summary>
    /// Registers the data layer on one SQLite database and the platform services that work on it.
    /// Web-only services (notifications, email sending, controllers) are the host's.
    /// </summary>
    public static IServiceCollection AddNopStandIn(this IServiceCollection services, NopStandInOptions options)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(options);

        services.AddSingleton(options);
        services.AddMemoryCache();
        services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
        services.AddSingleton<ILocker, Locker>();
        services.AddSingleton(_ => new SqliteNopDataProvider(options.ConnectionString));
        services.AddSingleton<INopDataProvider>(provider => provider.GetRequiredService<SqliteNopDataProvider>());
        services.AddSingleton(_ => new InstalledPlugins(options.PluginsFilePath));

        services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
        services.AddScoped<IMigrationManager, MigrationManager>();
        services.AddScoped<ISettingService, SettingService>();
        services.AddScoped<ILanguageService, LanguageService>();
        services.AddScoped<ILocalizationService, LocalizationService>();
        services.AddScoped<IScheduleTaskService, ScheduleTaskService>();
        services.AddScoped<IPermissionService, PermissionService>();
        services.AddScoped<IEncryptionService, EncryptionService>();
        services.AddScoped<IStoreService, StoreService>();
        services.AddScoped<IStoreContext, WebStoreContext>();
        services.AddScoped<IWorkContext, WebWorkContext>();
        services.AddScoped<IWebHelper, WebHelper>();
        services.AddScoped<ILogger, DefaultLogger>();
        services.AddScoped<IDateTimeHelper, DateTimeHelper>();
        services.AddScoped<IEmailAccountService, EmailAccountService>();
        services.AddScoped(typeof(IPluginManager<>), typeof(PluginManager<>));

        return services;
    }
}

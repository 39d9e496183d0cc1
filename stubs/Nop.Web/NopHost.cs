// Stand-in for nopCommerce's web host: registers what the plugin offers, installs or updates it, and builds the pipeline.
using System.Reflection;
using FluentValidation;
using FluentValidation.AspNetCore;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Web;

public class NopHost
{
    private readonly IList<(PluginDescriptor Descriptor, Assembly Assembly)> _plugins;
    private readonly List<INopStartup> _startups;

    public NopHost(WebApplicationBuilder builder)
    {
        var configuration = builder.Configuration;
        var services = builder.Services;
        var dataDirectory = Path.Combine(builder.Environment.ContentRootPath, configuration["DataDirectory"] ?? "App_Data");
        Directory.CreateDirectory(dataDirectory);

        Singleton<AppSettings>.Instance = new AppSettings([configuration.GetSection(nameof(CommonConfig)).Get<CommonConfig>()]);

        var certificate = HttpsCertificate.LoadOrCreate(dataDirectory);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));

        // The store's URL is the first listen address.
        var storeUrl = (configuration["Urls"] ?? "https://127.0.0.1:5443").Split(';')[0].TrimEnd('/') + "/";
        services.AddNopStandIn(new NopStandInOptions
        {
            ConnectionString = $"Data Source={Path.Combine(dataDirectory, "nop.db")}",
            StoreUrl = storeUrl,
            PluginsFilePath = Path.Combine(dataDirectory, "plugins.json")
        });

        var httpContextAccessor = new HttpContextAccessor();
        services.AddSingleton<IHttpContextAccessor>(httpContextAccessor);
        services.AddScoped<INotificationService, NotificationService>();
        services.AddScoped<IEmailSender>(_ => new FileEmailSender(Path.Combine(dataDirectory, "mail")));
        OutsideServers.Add(builder);
        services.AddRateLimiter(_ => { });
        services.AddSingleton<ScheduleTaskRunner>();
        services.AddHostedService(provider => provider.GetRequiredService<ScheduleTaskRunner>());

        _plugins = PluginLoader.Load(Path.Combine(builder.Environment.ContentRootPath, "Plugins"));
        var assemblies = _plugins.Select(plugin => plugin.Assembly).ToList();

        var mvc = services.AddControllersWithViews(options =>
            {
                options.ModelMetadataDetailsProviders.Add(new NopResourceDisplayNameMetadataProvider(httpContextAccessor));
                // Only the validators decide what is required, not the nullability of a model's properties.
                options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
            })
            // JSON keeps the models' property names (Data, RecordsTotal, ...), as nopCommerce answers its grids.
            .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);
        foreach (var assembly in assemblies)
            mvc.AddApplicationPart(assembly);
        mvc.AddRazorRuntimeCompilation(options =>
        {
            foreach (var assembly in assemblies)
                options.AdditionalReferencePaths.Add(assembly.Location);
        });
        services.AddFluentValidationAutoValidation();
        foreach (var assembly in assemblies)
            services.AddValidatorsFromAssembly(assembly, ServiceLifetime.Scoped);

        foreach (var (descriptor, _) in _plugins)
            services.AddSingleton(descriptor);
        foreach (var (implementation, service) in assemblies.FindImplementations(typeof(IConsumer<>)))
            services.AddScoped(service, implementation);
        foreach (var (implementation, _) in assemblies.FindImplementations(typeof(IScheduleTask)))
            services.AddScoped(implementation);
        foreach (var (implementation, service) in assemblies.FindImplementations(typeof(IPermissionConfigManager)))
            services.AddScoped(service, implementation);
        // Settings classes are injected loaded for the current store, as nopCommerce does.
        foreach (var (implementation, _) in assemblies.FindImplementations(typeof(ISettings)))
            services.AddScoped(implementation, provider => LoadSettings(provider, implementation));

        _startups = assemblies.FindImplementations(typeof(INopStartup))
            .Select(found => (INopStartup)Activator.CreateInstance(found.Implementation))
            .OrderBy(startup => startup.Order)
            .ToList();
        foreach (var startup in _startups)
            startup.ConfigureServices(services, configuration);
    }

    public async Task ConfigureAsync(WebApplication app)
    {
        await using (var scope = app.Services.CreateAsyncScope())
        {
            await NopSetup.EnsureDatabaseAsync(scope.ServiceProvider);
            foreach (var (descriptor, _) in _plugins)
                await InstallOrUpdateAsync(scope.ServiceProvider, descriptor);
        }

        app.UseRouting();
        foreach (var startup in _startups)
            startup.Configure(app);

        foreach (var routeProvider in _plugins.Select(plugin => plugin.Assembly).FindImplementations(typeof(IRouteProvider))
                     .Select(found => (IRouteProvider)Activator.CreateInstance(found.Implementation))
                     .OrderByDescending(provider => provider.Priority))
            routeProvider.RegisterRoutes(app);

        app.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
        AdminPage.Map(app);
    }

    private static object LoadSettings(IServiceProvider provider, Type settingsType)
    {
        var storeId = provider.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().GetAwaiter().GetResult().Id;
        var load = typeof(ISettingService).GetMethod(nameof(ISettingService.LoadSettingAsync))!.MakeGenericMethod(settingsType);
        var task = (Task)load.Invoke(provider.GetRequiredService<ISettingService>(), [storeId]);
        task!.GetAwaiter().GetResult();

        return task.GetType().GetProperty(nameof(Task<object>.Result))!.GetValue(task);
    }

    /// <summary>
    /// Installs a plugin that is not installed yet; runs the Update migrations and UpdateAsync when
    /// plugin.json's version is newer than the installed one.
    /// </summary>
    public static async Task InstallOrUpdateAsync(IServiceProvider services, PluginDescriptor descriptor)
    {
        var installedVersion = services.GetRequiredService<InstalledPlugins>().GetInstalledVersion(descriptor.SystemName);
        if (installedVersion == null)
        {
            await descriptor.CreateInstance(services).InstallAsync();
            return;
        }

        if (Version.TryParse(descriptor.Version, out var version) && Version.TryParse(installedVersion, out var installed) && version > installed)
        {
            services.GetRequiredService<IMigrationManager>().ApplyUpMigrations(descriptor.PluginType.Assembly, MigrationProcessType.Update);
            await descriptor.CreateInstance(services).UpdateAsync(installedVersion, descriptor.Version);
        }
    }
}

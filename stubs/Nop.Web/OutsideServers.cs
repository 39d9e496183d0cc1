// Stand-in for the servers outside nopCommerce: starts the Meta Graph and Telegram stand-ins in-process and points WithProxy() at them.
using Nop.Web.Framework.Infrastructure.Extensions;

namespace Nop.Web;

/// <summary>
/// Runs with the host: each stand-in listens on the address of its setting ("OutsideServers": "MetaGraph",
/// "Telegram"; port 0 picks a free port), and the bound address is what the plugin's clients are sent to.
/// </summary>
public sealed class OutsideServers(IConfiguration configuration, OutsideServerAddresses addresses) : IHostedService
{
    private WebApplication _metaGraphApp, _telegramApp;

    public MetaGraph.GraphState MetaGraph { get; } = new();
    public Telegram.TelegramState Telegram { get; } = new();
    public Uri MetaGraphAddress { get; private set; }
    public Uri TelegramAddress { get; private set; }

    public static void Add(WebApplicationBuilder builder)
    {
        builder.Services.AddSingleton<OutsideServerAddresses>();
        builder.Services.AddSingleton<OutsideServers>();
        builder.Services.AddHostedService(services => services.GetRequiredService<OutsideServers>());
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var settings = configuration.GetSection("OutsideServers");
        _metaGraphApp = global::MetaGraph.MetaGraphServer.Build(settings["MetaGraph"] ?? "http://127.0.0.1:5450", MetaGraph);
        _telegramApp = global::Telegram.TelegramServer.Build(settings["Telegram"] ?? "http://127.0.0.1:5451", Telegram);
        MetaGraphAddress = await StartAsync(_metaGraphApp, cancellationToken);
        TelegramAddress = await StartAsync(_telegramApp, cancellationToken);

        addresses.Set("graph.instagram.com", MetaGraphAddress);
        addresses.Set("graph.facebook.com", MetaGraphAddress);
        addresses.Set("api.telegram.org", TelegramAddress);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        foreach (var app in new[] { _metaGraphApp, _telegramApp }.Where(app => app != null))
        {
            await app.StopAsync(cancellationToken);
            await app.DisposeAsync();
        }
    }

    private static async Task<Uri> StartAsync(WebApplication app, CancellationToken cancellationToken)
    {
        await app.StartAsync(cancellationToken);
        return new Uri(app.Urls.First()); // the bound address, also for port 0
    }
}

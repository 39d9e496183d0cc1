using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Host;

/// <summary>
/// Starts the host's Program on a fresh data directory (a new SQLite database), as the start command does.
/// </summary>
public class HostFactory : WebApplicationFactory<Program>
{
    public HostFactory()
    {
        // The plugin assembly this test references is the one the host loads from Plugins/.
        _ = typeof(InstagramAutomationPlugin).Assembly;
    }

    public string DataDirectory { get; } = Path.Combine(Path.GetTempPath(), "nop-host-" + Guid.NewGuid().ToString("N"));

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("DataDirectory", DataDirectory);
        // The outside servers' stand-ins on free ports, so that hosts can run side by side.
        builder.UseSetting("OutsideServers:MetaGraph", "http://127.0.0.1:0");
        builder.UseSetting("OutsideServers:Telegram", "http://127.0.0.1:0");
    }

    /// <summary>
    /// The Meta Graph and Telegram stand-ins this host started, with their bound addresses.
    /// </summary>
    public Nop.Web.OutsideServers OutsideServers => Services.GetRequiredService<Nop.Web.OutsideServers>();

    public HttpClient CreateHttpsClient() => CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost") });

    public async Task<T> WithServicesAsync<T>(Func<IServiceProvider, Task<T>> action)
    {
        await using var scope = Services.CreateAsyncScope();
        return await action(scope.ServiceProvider);
    }

    /// <summary>
    /// Posts a form of the page at <paramref name="pageUrl"/> with its antiforgery token.
    /// </summary>
    public static async Task<HttpResponseMessage> PostWithTokenAsync(HttpClient client, string pageUrl, string postUrl,
        IDictionary<string, string> fields = null)
    {
        var page = await client.GetStringAsync(pageUrl);
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\"[^>]*value=\"([^\"]+)\"").Groups[1].Value;
        var form = new Dictionary<string, string>(fields ?? new Dictionary<string, string>()) { ["__RequestVerificationToken"] = token };
        return await client.PostAsync(postUrl, new FormUrlEncodedContent(form));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        try
        {
            Directory.Delete(DataDirectory, recursive: true);
        }
        catch (IOException)
        {
        }
    }
}

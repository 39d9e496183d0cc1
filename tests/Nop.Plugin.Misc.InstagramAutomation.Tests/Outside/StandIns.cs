using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Plugin.Misc.InstagramAutomation.Tests.Host;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Outside;

/// <summary>
/// Drives the host's outside-server stand-ins through their /_stub/ API, and the plugin's admin JSON actions.
/// </summary>
internal static class StandIns
{
    private static readonly HttpClient Client = new();

    public static async Task<JsonNode> PostAsync(Uri server, string path, object body)
    {
        using var response = await Client.PostAsJsonAsync(new Uri(server, path), body);
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync());
    }

    public static async Task<JsonNode> GetAsync(Uri server, string path) =>
        JsonNode.Parse(await Client.GetStringAsync(new Uri(server, path)));

    /// <summary>
    /// Posts to an admin action with the site-wide antiforgery token (taken from /Admin) and reads its JSON answer.
    /// </summary>
    public static async Task<JsonObject> PostActionAsync(HttpClient client, string url, IDictionary<string, string> fields = null)
    {
        using var response = await HostFactory.PostWithTokenAsync(client, "/Admin", url, fields);
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!.AsObject();
    }

    /// <summary>
    /// A property of the plugin's JSON answer, whatever the host's naming policy.
    /// </summary>
    public static JsonNode Field(this JsonObject json, string name) =>
        json.First(property => string.Equals(property.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>
    /// An Instagram account stored in the plugin's data, whose token is then saved on the token screen.
    /// </summary>
    public static Task<int> CreateAccountAsync(HostFactory factory, string externalId) => factory.WithServicesAsync(async services =>
    {
        var account = new SocialAccount
        {
            Platform = SocialPlatform.Instagram, ExternalId = externalId, Username = "contoso.shop", Label = "Contoso shop",
            Active = true, CreatedOnUtc = DateTime.UtcNow
        };
        await services.GetRequiredService<IInstagramAccountService>().InsertAccountAsync(account);
        return account.Id;
    });

    public static Task<(string Token, SocialToken Row)> StoredTokenAsync(HostFactory factory, int accountId) => factory.WithServicesAsync(async services =>
    {
        var tokens = services.GetRequiredService<IInstagramTokenService>();
        return (await tokens.GetDecryptedAccessTokenAsync(accountId), await tokens.GetTokenByAccountIdAsync(accountId));
    });
}

/*
 * Runs the account and token admin actions against the Graph server that HostFactory starts. Its
 * "/_stub" endpoints seed accounts and media and report what the plugin sent, such as webhook
 * subscriptions and token refreshes. ConnectAsync registers the account with Graph, creates it in
 * the plugin and saves its token through SaveAjax, and every test starts from there. Tests then
 * check the JSON answers, the Graph server's record of calls and the token stored in the database.
 */
using Xunit;
using Nop.Plugin.Misc.InstagramAutomation.Tests.Host;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Outside;

/// <summary>
/// The account and token screens against the Meta Graph stand-in.
/// </summary>
public class AccountConnectionTests : IDisposable
{
    /// <summary>
    /// The same external id is seeded into Graph and into the plugin's account, so Graph recognises
    /// the account the plugin asks about.
    /// </summary>
    private const string ExternalId = "17841400000000001";
    private readonly HostFactory _factory = new();

    public void Dispose() => _factory.Dispose();

    private Uri Graph => _factory.OutsideServers.MetaGraphAddress;

    /// <summary>
    /// The account known to Graph with its token, created in the plugin, its token saved on the token screen.
    /// </summary>
    private async Task<(HttpClient Client, int AccountId)> ConnectAsync()
    {
        // Graph learns the account together with the token "IG-TOKEN-1"; the same token is saved
        // in the plugin next, so Graph accepts it.
        await StandIns.PostAsync(Graph, "/_stub/accounts", new { id = ExternalId, username = "contoso.shop", platform = "instagram", access_token = "IG-TOKEN-1" });
        var accountId = await StandIns.CreateAccountAsync(_factory, ExternalId);
        var client = _factory.CreateHttpsClient();
        var saved = await StandIns.PostActionAsync(client, "/Admin/InstagramToken/SaveAjax",
            new Dictionary<string, string> { ["AccountId"] = accountId.ToString(), ["NewToken"] = "IG-TOKEN-1" });
        // On failure the assertion shows the action's own message.
        Assert.True((bool)saved.Field("success"), (string)saved.Field("message"));
        return (client, accountId);
    }

    [Fact]
    public async Task TestConnection_OnBothScreens_ReadsTheAccountAndSubscribesItsWebhooks()
    {
        var (client, accountId) = await ConnectAsync();

        // The list screen and the token screen test the same account, with parameters named "id"
        // and "accountId" respectively.
        var fromList = await StandIns.PostActionAsync(client, "/Admin/InstagramAccount/TestConnection", new Dictionary<string, string> { ["id"] = accountId.ToString() });
        var fromToken = await StandIns.PostActionAsync(client, "/Admin/InstagramToken/Test", new Dictionary<string, string> { ["accountId"] = accountId.ToString() });

        foreach (var answer in new[] { fromList, fromToken })
        {
            Assert.True((bool)answer.Field("success"));
            Assert.Contains("contoso.shop", (string)answer.Field("message"));
            Assert.Contains("comments, messages, messaging_postbacks", (string)answer.Field("message"));
        }
        var subscriptions = (await StandIns.GetAsync(Graph, "/_stub/sent"))["subscriptions"]!.AsArray();
        // Two subscriptions, one for each test call, each for this account on graph.instagram.com
        // with the three fields in this order.
        Assert.Equal(2, subscriptions.Count);
        Assert.All(subscriptions, subscription =>
        {
            Assert.Equal(ExternalId, (string)subscription!["account_id"]);
            Assert.Equal("graph.instagram.com", (string)subscription["host"]);
            Assert.Equal(["comments", "messages", "messaging_postbacks"], subscription["subscribed_fields"]!.AsArray().Select(field => (string)field));
        });
        var (stored, row) = await StandIns.StoredTokenAsync(_factory, accountId);
        Assert.Equal("IG-TOKEN-1", stored);
        // A token saved by hand carries no expiry.
        Assert.Null(row.ExpiresAtUtc);
    }

    [Fact]
    public async Task Refresh_WithAndWithoutAnExpiry_StoresTheNewToken_AndAnUnknownTokenFails()
    {
        var (client, accountId) = await ConnectAsync();
        var refresh = new Dictionary<string, string> { ["accountId"] = accountId.ToString() };

        // Without an expiry, then with the expiry the first refresh stored.
        Assert.True((bool)(await StandIns.PostActionAsync(client, "/Admin/InstagramToken/Refresh", refresh)).Field("success"));
        var (first, firstRow) = await StandIns.StoredTokenAsync(_factory, accountId);
        // The first refresh stores an expiry about 60 days ahead, accepted within a day either
        // side.
        Assert.InRange(firstRow.ExpiresAtUtc!.Value, DateTime.UtcNow.AddDays(59), DateTime.UtcNow.AddDays(61));
        Assert.True((bool)(await StandIns.PostActionAsync(client, "/Admin/InstagramToken/Refresh", refresh)).Field("success"));
        var (second, _) = await StandIns.StoredTokenAsync(_factory, accountId);

        var refreshes = (await StandIns.GetAsync(Graph, "/_stub/sent"))["refreshes"]!.AsArray();
        // Each refresh sends the token the previous step stored: first "IG-TOKEN-1" is exchanged
        // for first, then first is exchanged for second.
        Assert.Equal(["IG-TOKEN-1", first], refreshes.Select(sent => (string)sent!["access_token"]));
        Assert.Equal([first, second], refreshes.Select(sent => (string)sent!["new_access_token"]));
        Assert.All(refreshes, sent => Assert.Equal("graph.instagram.com", (string)sent!["host"]));
        // The token left by the second refresh still passes the test action.
        Assert.True((bool)(await StandIns.PostActionAsync(client, "/Admin/InstagramToken/Test", refresh)).Field("success"));

        // A token the Graph stand-in does not know: saved as typed, refused by refresh and test, kept as it is.
        await StandIns.PostActionAsync(client, "/Admin/InstagramToken/SaveAjax", new Dictionary<string, string> { ["AccountId"] = accountId.ToString(), ["NewToken"] = "NOT-A-META-TOKEN" });
        var refused = await StandIns.PostActionAsync(client, "/Admin/InstagramToken/Refresh", refresh);
        var test = await StandIns.PostActionAsync(client, "/Admin/InstagramToken/Test", refresh);

        Assert.False((bool)refused.Field("success"));
        Assert.Contains("Invalid OAuth access token", (string)refused.Field("message"));
        Assert.False((bool)test.Field("success"));
        Assert.Contains("Invalid OAuth access token", (string)test.Field("message"));
        // The refused token stays stored exactly as typed.
        Assert.Equal("NOT-A-META-TOKEN", (await StandIns.StoredTokenAsync(_factory, accountId)).Token);
        // Still only two refreshes recorded, so the refused refresh added nothing to Graph's
        // record.
        Assert.Equal(2, (await StandIns.GetAsync(Graph, "/_stub/sent"))["refreshes"]!.AsArray().Count);
    }

    [Fact]
    public async Task GetAccountMedia_ListsTheAccountsMediaNewestFirst()
    {
        var (client, accountId) = await ConnectAsync();
        // Two media are posted in order; Graph answers with the generated id that the assertions
        // compare.
        var older = await StandIns.PostAsync(Graph, $"/_stub/accounts/{ExternalId}/media",
            new { caption = "Summer sale", media_url = "https://cdn.example/1.jpg", permalink = "https://www.instagram.com/p/one/" });
        var newer = await StandIns.PostAsync(Graph, $"/_stub/accounts/{ExternalId}/media",
            new { caption = "New arrivals", media_type = "VIDEO", thumbnail_url = "https://cdn.example/2.jpg", permalink = "https://www.instagram.com/p/two/" });

        var answer = await StandIns.PostActionAsync(client, "/Admin/InstagramKeyword/GetAccountMedia", new Dictionary<string, string> { ["socialAccountId"] = accountId.ToString() });

        Assert.True((bool)answer.Field("ok"));
        var items = answer.Field("items")!.AsArray().Select(item => item!.AsObject()).ToList();
        // The newer item comes first, and each item's label is its caption.
        Assert.Equal([(string)newer["id"], (string)older["id"]], items.Select(item => (string)item.Field("id")));
        Assert.Equal(["New arrivals", "Summer sale"], items.Select(item => (string)item.Field("label")));
        // For the video, thumbnail_url comes back as thumbnailUrl; for the older item, the
        // permalink is returned unchanged.
        Assert.Equal("https://cdn.example/2.jpg", (string)items[0].Field("thumbnailUrl"));
        Assert.Equal("https://www.instagram.com/p/one/", (string)items[1].Field("permalink"));
    }
}

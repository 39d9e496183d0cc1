using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Tests.Host;
using Nop.Plugin.Misc.InstagramAutomation.Tests.Outside;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Automation;

/// <summary>
/// A host set up as a new user does it on the screens (Meta app secret, account, token, the trial's one keyword,
/// Configure), with the Graph and Telegram stand-ins, signed webhooks and "Run now" of the schedule task.
/// </summary>
public sealed class Shop : IDisposable
{
    public const string IgId = "17841400000000001", Secret = "app-secret", Bot = "7001234567:AAF-token", Chat = "-100200";

    private const string Flow = """
        {"startStepKey":"s1","steps":[
         {"key":"s1","text":"Want the catalog?","transitions":[{"mode":"button","label":"Yes","payload":"YES","nextStepKey":"s2"},{"mode":"button","label":"No","payload":"NO","nextStepKey":"s3"}],
          "reask":{"enabled":true,"afterMinutes":30,"retries":1,"closingText":"Bye for now","attempts":[{"text":"Still there?"}]}},
         {"key":"s2","text":"Which size?","transitions":[{"mode":"button","label":"Small","payload":"SMALL","nextStepKey":"s3"},{"mode":"button","label":"Large","payload":"LARGE","nextStepKey":"s3"}]},
         {"key":"s3","text":"Thanks, here it is","resourceUrl":"https://shop.example/catalog","isTerminal":true,"transitions":[]}]}
        """;

    public Shop() => Client = Factory.CreateHttpsClient();

    public HostFactory Factory { get; } = new();
    public HttpClient Client { get; }
    public Uri Graph => Factory.OutsideServers.MetaGraphAddress;
    public string MailDirectory => Path.Combine(Factory.DataDirectory, "mail");

    public void Dispose() => Factory.Dispose();

    public static Dictionary<string, string> SimpleKeyword(bool autoApprove = true) => new()
    {
        ["Keyword"] = "price", ["ResponseModeId"] = "2", ["PublicReplyVariants"] = "Sent you a DM!", ["DmText"] = "Here is the price list",
        ["ResourceUrl"] = "https://shop.example/prices", ["AutoApprove"] = autoApprove.ToString()
    };

    public static Dictionary<string, string> FlowKeyword(bool autoApprove = true) => new()
    {
        ["Keyword"] = "catalog", ["ResponseModeId"] = "3", ["PublicReplyVariants"] = "Check your DMs", ["DmFlowJson"] = Flow, ["AutoApprove"] = autoApprove.ToString()
    };

    /// <summary>
    /// The account known to Graph, the Meta app secret, the account with its token, the keyword, then Configure
    /// with the master switch on unless <paramref name="configure"/> says otherwise.
    /// </summary>
    public static async Task<Shop> OpenAsync(Dictionary<string, string> keyword, Dictionary<string, string> configure = null)
    {
        var shop = new Shop();
        await StandIns.PostAsync(shop.Graph, "/_stub/accounts", new { id = IgId, username = "contoso.shop", platform = "instagram", access_token = "IG-TOKEN-1" });
        await shop.SaveSecretAsync();
        await shop.SubmitAsync("/Admin/InstagramAccount/Create", new() { ["ExternalId"] = IgId, ["Username"] = "contoso.shop", ["Label"] = "Contoso" });
        await shop.SaveTokenAsync("IG-TOKEN-1");
        await shop.SubmitAsync("/Admin/InstagramKeyword/Create", new(keyword) { ["SocialAccountId"] = "1" });
        await shop.SubmitAsync("/Admin/InstagramConfiguration/Configure", new(configure ?? []) { ["TaskMasterEnabled"] = configure?.GetValueOrDefault("TaskMasterEnabled") ?? "true" });
        return shop;
    }

    public Task SaveSecretAsync() => SubmitAsync("/Admin/InstagramMetaApp/Index", new() { ["MetaAppId"] = "123456", ["MetaAppSecret"] = Secret });

    public Task SaveTokenAsync(string token) =>
        StandIns.PostActionAsync(Client, "/Admin/InstagramToken/SaveAjax", new Dictionary<string, string> { ["AccountId"] = "1", ["NewToken"] = token });

    public Task ConfigureAsync(Dictionary<string, string> fields) => SubmitAsync("/Admin/InstagramConfiguration/Configure", fields);

    /// <summary>
    /// The bot known to the Telegram stand-in, saved on Configure with approval and alerts on, its webhook registered;
    /// button presses reach this host in-process.
    /// </summary>
    public async Task ConnectTelegramAsync()
    {
        await StandIns.PostAsync(Factory.OutsideServers.TelegramAddress, "/_stub/bots", new { token = Bot });
        Factory.OutsideServers.Telegram.WebhookHandler = Factory.Server.CreateHandler();
        await ConfigureAsync(new() { ["TelegramBotToken"] = Bot, ["TelegramChatId"] = Chat, ["TelegramApprovalEnabled"] = "true", ["NotifyByTelegram"] = "true" });
        await StandIns.PostActionAsync(Client, "/Admin/InstagramConfiguration/RegisterTelegramWebhook");
    }

    /// <summary>
    /// Posts the first form of <paramref name="page"/> as shown, with <paramref name="fields"/> changed.
    /// </summary>
    public Task SubmitAsync(string page, Dictionary<string, string> fields) => Screens.Screen.SubmitAsync(Client, page, fields, button: null);

    public static string Sign(string body, string secret = Secret) =>
        "sha256=" + Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(body)));

    /// <summary>
    /// Posts a webhook body signed with <paramref name="sign"/> (the app secret by default; null header when it gives null).
    /// </summary>
    public async Task<HttpStatusCode> WebhookAsync(object payload, Func<string, string> sign = null)
    {
        var body = payload as string ?? JsonSerializer.Serialize(payload);
        using var request = new HttpRequestMessage(HttpMethod.Post, "/Plugins/InstagramAutomation/webhook") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        if ((sign ?? (text => Sign(text)))(body) is { } signature)
            request.Headers.Add("X-Hub-Signature-256", signature);
        using var response = await Client.SendAsync(request);
        return response.StatusCode;
    }

    public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public static object Entries(params object[] entries) => new { @object = "instagram", entry = entries };

    public static object Comment(string commentId, string text, string user, long? time = null) => Entries(new
    {
        id = IgId, time = time ?? Now,
        changes = new[] { new { field = "comments", value = new { id = commentId, text, from = new { id = user, username = user.ToLowerInvariant() }, media = new { id = "P1" } } } }
    });

    public static object Dm(string user, string mid, string text, string payload = null, long? time = null) => Entries(new
    {
        id = IgId, time = time ?? Now,
        messaging = new[] { new { sender = new { id = user }, recipient = new { id = IgId }, message = new { mid, text, quick_reply = payload == null ? null : new { payload } } } }
    });

    /// <summary>
    /// "Run now" of the automation task on /Admin.
    /// </summary>
    public async Task RunAsync()
    {
        var url = Regex.Match(await Client.GetStringAsync("/Admin"), "action=\"(/Admin/Host/Task/\\d+/Run)\"").Groups[1].Value;
        (await HostFactory.PostWithTokenAsync(Client, "/Admin", url)).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// What the Graph stand-in received: "replies" (public comment replies) or "messages" (DMs and private replies), or "refreshes".
    /// </summary>
    public async Task<List<JsonNode>> SentAsync(string kind) => (await StandIns.GetAsync(Graph, "/_stub/sent"))[kind]!.AsArray().ToList();

    public async Task<List<JsonNode>> ChatAsync() =>
        (await StandIns.GetAsync(Factory.OutsideServers.TelegramAddress, "/_stub/bots/" + Bot))["chats"]?[Chat]?.AsArray().ToList() ?? [];

    public Task<List<T>> RowsAsync<T>() where T : BaseEntity =>
        Factory.WithServicesAsync(services => Task.FromResult(services.GetRequiredService<IRepository<T>>().Table.ToList().OrderBy(row => row.Id).ToList()));

    /// <summary>
    /// Changes stored rows through the host's repository, e.g. to move a time into the past.
    /// </summary>
    public Task ChangeAsync<T>(Func<T, bool> which, Action<T> change) where T : BaseEntity => Factory.WithServicesAsync(async services =>
    {
        var repository = services.GetRequiredService<IRepository<T>>();
        foreach (var row in repository.Table.ToList().Where(which))
        {
            change(row);
            await repository.UpdateAsync(row);
        }
        return true;
    });
}

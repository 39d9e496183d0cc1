/*
 * Drives admin screens through HostFactory's HTTPS client. Forms are posted with
 * HostFactory.PostWithTokenAsync, given the page the form comes from and the action URL to post
 * to. xUnit builds a new factory and client for every test and disposes the factory afterwards, so
 * no test sees another's data. The tests cover onboarding progress, the stored Meta app secret
 * checked by the webhook signature, opt-out create and delete, and the log list with details,
 * purge, selected delete and clear.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Plugin.Misc.InstagramAutomation.Tests.Host;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Menu;

/// <summary>
/// The screens the admin menu links to beyond the first commit's controllers: onboarding, opt-outs, Meta app, logs.
/// </summary>
public class MenuScreenTests : IDisposable
{
    private readonly HostFactory _factory = new();
    private readonly HttpClient _client;

    public MenuScreenTests() => _client = _factory.CreateHttpsClient();

    public void Dispose() => _factory.Dispose();

    private Task<HttpResponseMessage> PostAsync(string page, string action, Dictionary<string, string> fields = null) =>
        HostFactory.PostWithTokenAsync(_client, page, action, fields);

    /// <summary>
    /// The app id is fixed and only the secret varies, so a test can store one secret and sign
    /// webhooks with another.
    /// </summary>
    private Task<HttpResponseMessage> SaveMetaAppAsync(string secret) => PostAsync("/Admin/InstagramMetaApp/Index", "/Admin/InstagramMetaApp/Index",
        new() { ["MetaAppId"] = "123456", ["MetaAppSecret"] = secret });

    [Fact]
    public async Task Onboarding_TurnsTheMetaAppStepDoneOnceIdAndSecretAreSaved()
    {
        var before = await _client.GetStringAsync("/Admin/InstagramOnboarding/Index");
        await SaveMetaAppAsync("app-secret");
        var after = await _client.GetStringAsync("/Admin/InstagramOnboarding/Index");

        // Saving the app id and secret moves the counter from 0 to 1 of 4, and the page links to
        // the Meta app screen.
        Assert.Contains("0 of 4 steps completed", before);
        Assert.Contains("1 of 4 steps completed", after);
        Assert.Contains("href=\"/Admin/InstagramMetaApp\"", after);
    }

    [Fact]
    public async Task MetaApp_StoresTheSecretThatTheWebhookThenChecksSignaturesWith()
    {
        var saved = await SaveMetaAppAsync("app-secret");
        var page = await saved.Content.ReadAsStringAsync();
        // The body is serialized once and reused, so both signatures cover the same bytes;
        // "@object" serializes as the JSON property "object", and time is the current Unix second.
        var body = JsonSerializer.Serialize(new
        {
            @object = "instagram",
            entry = new[] { new { id = "17841400000000000", time = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), changes = Array.Empty<object>() } }
        });

        async Task<HttpStatusCode> PostWebhookAsync(string secret)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/Plugins/InstagramAutomation/webhook") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            // Automation.Shop.Sign produces the X-Hub-Signature-256 value for this body and
            // secret; the webhook compares it with one computed from the stored secret.
            request.Headers.Add("X-Hub-Signature-256", Automation.Shop.Sign(body, secret));
            return (await _client.SendAsync(request)).StatusCode;
        }

        Assert.Contains("A secret is already stored", page);
        // A signature made with the wrong secret gets 403; only the correctly signed post returns
        // 200, and exactly one event is stored, so the refused post stored nothing.
        Assert.Equal(HttpStatusCode.Forbidden, await PostWebhookAsync("wrong-secret"));
        Assert.Equal(HttpStatusCode.OK, await PostWebhookAsync("app-secret"));
        Assert.Equal(1, await _factory.WithServicesAsync(services => services.GetRequiredService<IRepository<InstagramEvent>>().Table.CountAsync()));
    }

    [Fact]
    public async Task OptOuts_AddRefusesAnEmptyUserThenAddsAndDeletes()
    {
        var account = await _factory.WithServicesAsync(async services =>
        {
            // The account is inserted through the account service so that opt-outs have a
            // SocialAccountId to point at.
            var created = new SocialAccount { ExternalId = "1784", Username = "shop", Platform = SocialPlatform.Instagram, Active = true, CreatedOnUtc = DateTime.UtcNow };
            await services.GetRequiredService<IInstagramAccountService>().InsertAccountAsync(created);
            return created;
        });
        async Task<string> ListAsync() => await (await PostAsync("/Admin/InstagramOptOut/List", "/Admin/InstagramOptOut/List")).Content.ReadAsStringAsync();

        // An empty FromUser must be refused with its message and create no row.
        var refused = await PostAsync("/Admin/InstagramOptOut/Create", "/Admin/InstagramOptOut/Create", new() { ["SocialAccountId"] = account.Id.ToString(), ["FromUser"] = "" });
        await PostAsync("/Admin/InstagramOptOut/Create", "/Admin/InstagramOptOut/Create", new() { ["SocialAccountId"] = account.Id.ToString(), ["FromUser"] = "ig-user-1" });
        var listed = await ListAsync();
        // Reads the Id from the first Data row, which works because only one opt-out exists at
        // this point.
        var optOutId = JsonDocument.Parse(listed).RootElement.GetProperty("Data")[0].GetProperty("Id").GetInt32();
        await PostAsync("/Admin/InstagramOptOut/List", "/Admin/InstagramOptOut/Delete", new() { ["id"] = optOutId.ToString() });

        Assert.Contains("The user is required.", await refused.Content.ReadAsStringAsync());
        Assert.Contains("ig-user-1", listed);
        Assert.DoesNotContain("ig-user-1", await ListAsync());
    }

    [Fact]
    public async Task Logs_ListViewPurgeDeleteSelectedAndClearAll()
    {
        var ids = await _factory.WithServicesAsync(async services =>
        {
            var logService = services.GetRequiredService<ISocialEventLogService>();
            foreach (var message in new[] { "old entry", "kept entry", "selected entry" })
                await logService.LogAsync(0, logService.GenerateTraceId(), SocialEventLogLevel.Info, "test", message);
            var repository = services.GetRequiredService<IRepository<SocialEventLog>>();
            var entries = repository.Table.OrderBy(entry => entry.Id).ToList();
            // Backdates only the first entry by 400 days so that Purge removes it, while the two
            // created now stay, as the after-purge list shows.
            entries[0].CreatedOnUtc = DateTime.UtcNow.AddDays(-400);
            await repository.UpdateAsync(entries[0]);
            // Ids are returned in insertion order: old, kept, selected.
            return entries.Select(entry => entry.Id).ToList();
        });
        async Task<string> ListAsync() => await (await PostAsync("/Admin/InstagramLog/List", "/Admin/InstagramLog/List")).Content.ReadAsStringAsync();

        var details = await _client.GetStringAsync($"/Admin/InstagramLog/Details/{ids[1]}");
        await PostAsync("/Admin/InstagramLog/List", "/Admin/InstagramLog/Purge");
        var afterPurge = await ListAsync();
        // Deletes only the "selected entry" by its id, leaving "kept entry".
        await PostAsync("/Admin/InstagramLog/List", "/Admin/InstagramLog/DeleteSelected", new() { ["selectedIds"] = ids[2].ToString() });
        var afterDelete = await ListAsync();
        await PostAsync("/Admin/InstagramLog/List", "/Admin/InstagramLog/ClearAll");

        Assert.Contains("kept entry", details);
        Assert.DoesNotContain("old entry", afterPurge);
        Assert.Contains("selected entry", afterPurge);
        Assert.DoesNotContain("selected entry", afterDelete);
        Assert.Contains("kept entry", afterDelete);
        // After ClearAll the list reports no records at all.
        Assert.Contains("\"RecordsTotal\":0", await ListAsync());
    }
}

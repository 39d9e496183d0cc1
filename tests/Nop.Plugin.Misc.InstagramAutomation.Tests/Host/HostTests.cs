/*
 * Runs the whole shop through HostFactory and checks the plugin from outside over HTTP: its admin
 * menu, the webhook verification handshake, and what uninstalling takes away.
 */
using System.Net;
using Nop.Services.Configuration;
using Nop.Services.Security;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Host;

public class HostTests : IDisposable
{
    private readonly HostFactory _factory = new();

    public void Dispose() => _factory.Dispose();

    [Fact]
    public async Task Admin_ListsThePluginMenuWithLinksToItsScreens()
    {
        var page = await _factory.CreateHttpsClient().GetStringAsync("/Admin");

        Assert.Contains("href=\"/Admin/InstagramDashboard/Index\"", page);
        Assert.Contains("href=\"/Admin/InstagramApprovalQueue/List\"", page);
        Assert.Contains("href=\"/Admin/InstagramLog/List\"", page);
        Assert.Contains("Instagram automation task", page);
    }

    [Fact]
    public async Task Webhook_AnswersTheChallengeOnlyForTheStoredTokenOverHttps()
    {
        // The expected verify token is read the way the plugin keeps it, encrypted in its
        // settings, and decrypted through the encryption service.
        var token = await _factory.WithServicesAsync(async services => services.GetRequiredService<IEncryptionService>().DecryptText(
            (await services.GetRequiredService<ISettingService>().LoadSettingAsync<InstagramAutomationSettings>()).WebhookVerifyTokenEncrypted));
        string Url(string verifyToken) => $"/Plugins/InstagramAutomation/webhook?hub.mode=subscribe&hub.verify_token={verifyToken}&hub.challenge=123";
        var https = _factory.CreateHttpsClient();

        Assert.Equal("123", await https.GetStringAsync(Url(token)));
        Assert.Equal(HttpStatusCode.Forbidden, (await https.GetAsync(Url("wrong"))).StatusCode);
        // The right token over the plain client is still refused, so the challenge is echoed only
        // when both the token and HTTPS hold.
        Assert.Equal(HttpStatusCode.Forbidden, (await _factory.CreateClient().GetAsync(Url(token))).StatusCode);
    }

    [Fact]
    public async Task Uninstall_RemovesThePermissionSoTheScreenIsRefused()
    {
        var client = _factory.CreateHttpsClient();

        // The uninstall is posted through the same client that makes the checks below, so they see
        // its effect.
        var uninstall = await HostFactory.PostWithTokenAsync(client, "/Admin", "/Admin/Host/Plugin/Misc.InstagramAutomation/Uninstall");

        Assert.Equal(HttpStatusCode.OK, uninstall.StatusCode); // redirected back to /Admin
        // Once uninstalled, the screen is refused and the menu no longer links to it, so the
        // permission and the menu entry both go with the plugin.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/Admin/InstagramDashboard/Index")).StatusCode);
        Assert.DoesNotContain("InstagramDashboard", await client.GetStringAsync("/Admin"));
    }
}

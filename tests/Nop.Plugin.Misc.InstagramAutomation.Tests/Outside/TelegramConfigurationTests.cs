/*
 * Drives Configure's Telegram test message and webhook registration against the Telegram server
 * that HostFactory starts. SetBotAsync writes the encrypted bot token and the chat id straight
 * through ISettingService, and ResourceAsync reads the localized texts so the assertions don't
 * hard-code wording. One test registers the bot with the server first and inspects what the server
 * received. The other covers a missing token and a token the server does not know.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Plugin.Misc.InstagramAutomation.Tests.Host;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Outside;

/// <summary>
/// Configure's Telegram buttons against the Telegram stand-in.
/// </summary>
public class TelegramConfigurationTests : IDisposable
{
    private const string BotToken = "7001234567:AAF-stand-in_token";
    private const string ChatId = "-1002003004005";
    private readonly HostFactory _factory = new();

    public void Dispose() => _factory.Dispose();

    private Uri Telegram => _factory.OutsideServers.TelegramAddress;

    /// <summary>
    /// What Configure's Save stores for the bot token and chat id.
    /// </summary>
    private Task<InstagramAutomationSettings> SetBotAsync(string botToken) => _factory.WithServicesAsync(async services =>
    {
        var settingService = services.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<InstagramAutomationSettings>();
        // The bot token is stored encrypted through IEncryptionService, in the field the plugin
        // reads it from.
        settings.TelegramBotTokenEncrypted = services.GetRequiredService<IEncryptionService>().EncryptText(botToken);
        settings.TelegramChatId = ChatId;
        // Settings are saved as a whole, so the install-generated TelegramWebhookSecret is kept
        // and comes back in the returned object.
        await settingService.SaveSettingAsync(settings);
        return settings;
    });

    private Task<string> ResourceAsync(string name) => _factory.WithServicesAsync(services =>
        services.GetRequiredService<ILocalizationService>().GetResourceAsync("Plugins.Misc.InstagramAutomation.Configuration." + name));

    [Fact]
    public async Task TestMessageAndWebhook_ReachTheTelegramStandIn()
    {
        // The server only accepts tokens registered here first.
        await StandIns.PostAsync(Telegram, "/_stub/bots", new { token = BotToken });
        var settings = await SetBotAsync(BotToken);
        var client = _factory.CreateHttpsClient();

        // Both actions post no fields and use only the saved settings.
        var test = await StandIns.PostActionAsync(client, "/Admin/InstagramConfiguration/TestTelegram");
        var register = await StandIns.PostActionAsync(client, "/Admin/InstagramConfiguration/RegisterTelegramWebhook");

        Assert.True((bool)test.Field("success"));
        Assert.True((bool)register.Field("success"));
        var bot = await StandIns.GetAsync(Telegram, "/_stub/bots/" + BotToken);
        // Exactly one message reached the chat, with the localized test text and HTML parse mode.
        var message = Assert.Single(bot["chats"]![ChatId]!.AsArray());
        Assert.Equal(await ResourceAsync("TestTelegram.TestMessage"), (string)message!["text"]);
        Assert.Equal("HTML", (string)message["parse_mode"]);
        var webhook = bot["webhook"]!;
        Assert.NotEmpty(settings.TelegramWebhookSecret);
        // The webhook's secret_token must equal the secret install generated, so a later webhook
        // call can be matched against it.
        Assert.Equal(settings.TelegramWebhookSecret, (string)webhook["secret_token"]);
        Assert.EndsWith("/instagram/telegram/webhook", (string)webhook["url"]);
        Assert.StartsWith("https://", (string)webhook["url"]);
        // The success message repeats the registered https URL, which ends in the plugin's
        // Telegram webhook path.
        Assert.Contains((string)webhook["url"], (string)register.Field("message"));
        // Only callback_query updates are requested.
        Assert.Equal(["callback_query"], webhook["allowed_updates"]!.AsArray().Select(update => (string)update));
    }

    [Fact]
    public async Task WithoutABotToken_TheScreenSaysSo_AndATokenTelegramRefusesFails()
    {
        // No SetBotAsync here, so the freshly installed settings have no bot token.
        var client = _factory.CreateHttpsClient();

        var test = await StandIns.PostActionAsync(client, "/Admin/InstagramConfiguration/TestTelegram");
        var register = await StandIns.PostActionAsync(client, "/Admin/InstagramConfiguration/RegisterTelegramWebhook");

        Assert.False((bool)test.Field("success"));
        Assert.Equal(await ResourceAsync("TestTelegram.NotConfigured"), (string)test.Field("message"));
        Assert.False((bool)register.Field("success"));
        Assert.Equal(await ResourceAsync("RegisterWebhook.NotConfigured"), (string)register.Field("message"));

        // A bot token the stand-in does not know gets Telegram's 401, which the screen reports as a failed send.
        await SetBotAsync("7009999999:unknown");
        var refused = await StandIns.PostActionAsync(client, "/Admin/InstagramConfiguration/TestTelegram");
        Assert.False((bool)refused.Field("success"));
        Assert.Equal(await ResourceAsync("TestTelegram.Failed"), (string)refused.Field("message"));
    }
}

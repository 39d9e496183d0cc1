using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Caching;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Plugin.Misc.InstagramAutomation.Tests.Host;
using Nop.Plugin.Misc.InstagramAutomation.Tests.Outside;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Automation;

/// <summary>
/// The jobs of the automation task, each driven through the host as a user does, against the stand-ins.
/// </summary>
public class AutomationJobTests
{
    /// <summary>
    /// A missing property gives null; the private-reply check below expects exactly that for
    /// recipient_id.
    /// </summary>
    private static string Text(JsonNode node, string name) => (string)node[name];

    [Fact]
    public async Task ASignedMatchingComment_GetsThePublicReplyAndAPrivateReplyOnTheScheduledRun_OnceAndOnlyIfItMatches_EvenWhenTheDmIsRetried()
    {
        using var shop = await Shop.OpenAsync(Shop.SimpleKeyword());
        // Another account's token: the comment reply goes out, the DM from this account is refused.
        await StandIns.PostAsync(shop.Graph, "/_stub/accounts", new { id = "17841400000000002", username = "other.shop", platform = "instagram", access_token = "IG-TOKEN-2" });
        await shop.SaveTokenAsync("IG-TOKEN-2");
        // Serialized once so the identical payload is posted twice. Only two events (C1 and C2)
        // are expected afterwards, so the repeat must not be stored again.
        var comment = JsonSerializer.Serialize(Shop.Comment("C1", "What is the PRICE?", "U1"));

        Assert.Equal(HttpStatusCode.OK, await shop.WebhookAsync(comment));
        Assert.Equal(HttpStatusCode.OK, await shop.WebhookAsync(comment));
        Assert.Equal(HttpStatusCode.OK, await shop.WebhookAsync(Shop.Comment("C2", "nice picture", "U2")));
        // The schedule task enabled on /Admin: the host's scheduler runs it at once, then every 60 seconds.
        var toggle = Regex.Match(await shop.Client.GetStringAsync("/Admin"), "/Admin/Host/Task/\\d+/Toggle").Value;
        await HostFactory.PostWithTokenAsync(shop.Client, "/Admin", toggle);
        for (var wait = 0; wait < 100 && (await shop.RowsAsync<ScheduleTask>()).Single().LastSuccessUtc == null; wait++)
            await Task.Delay(200);
        // The DM was refused with IG-TOKEN-2, so the reply waits in Retrying. Restoring IG-TOKEN-1
        // and moving its retry time a minute back makes it due on the next manual run.
        Assert.Equal(PendingReplyStatus.Retrying, Assert.Single(await shop.RowsAsync<InstagramPendingReply>()).Status);
        await shop.SaveTokenAsync("IG-TOKEN-1");
        await shop.ChangeAsync<InstagramPendingReply>(_ => true, row => row.NextRetryAtUtc = DateTime.UtcNow.AddMinutes(-1));
        await shop.RunAsync();

        // Exactly one public reply and one DM, despite the duplicate webhook and the retried DM,
        // and nothing for the non-matching C2.
        var reply = Assert.Single(await shop.SentAsync("replies"));
        Assert.Equal(("C1", "Sent you a DM!"), (Text(reply, "comment_id"), Text(reply, "message")));
        var message = Assert.Single(await shop.SentAsync("messages"));
        // A private reply: sent through the account id endpoint and addressed by comment_id, with
        // no recipient_id.
        Assert.Equal((Shop.IgId, "C1", null, "Here is the price list\nhttps://shop.example/prices"),
            (Text(message, "endpoint"), Text(message, "comment_id"), Text(message, "recipient_id"), Text(message, "text")));
        Assert.Equal([InstagramEventStatus.Processed, InstagramEventStatus.Processed],
            (await shop.RowsAsync<InstagramEvent>()).Select(stored => (InstagramEventStatus)stored.StatusId));
        Assert.Equal(PendingReplyStatus.Sent, Assert.Single(await shop.RowsAsync<InstagramPendingReply>()).Status);
    }

    [Fact]
    public async Task AFlowKeyword_StartsTheFlow_AdvancesByWebhookAndByPolling_Nudges_Completes_AndAnOptOutStopsIt()
    {
        // A cooldown of 0 lets each flow step go out on the same run that handles the answer.
        using var shop = await Shop.OpenAsync(Shop.FlowKeyword(), new() { ["FlowMessageCooldownSeconds"] = "0" });
        // Posts the optional webhook, runs the task once, and returns the latest message Graph
        // received, or null when none was sent.
        async Task<JsonNode> RunAsync(object webhook = null)
        {
            if (webhook != null)
                await shop.WebhookAsync(webhook);
            await shop.RunAsync();
            return (await shop.SentAsync("messages")).LastOrDefault();
        }

        var start = await RunAsync(Shop.Comment("C1", "Catalog please", "U1"));
        Assert.Equal(("C1", "Want the catalog?"), (Text(start, "comment_id"), Text(start, "text")));
        Assert.Equal(["Yes:YES", "No:NO"], start["quick_replies"]!.AsArray().Select(reply => $"{reply!["title"]}:{reply["payload"]}"));
        // The quick-reply payload YES matches the first option, so the flow moves on; the next
        // step goes out as a RESPONSE with two options.
        var next = await RunAsync(Shop.Dm("U1", "m1", "Yes", "YES"));
        Assert.Equal(("U1", "Which size?", "RESPONSE", 2), (Text(next, "recipient_id"), Text(next, "text"), Text(next, "messaging_type"), next["quick_replies"]!.AsArray().Count));
        // Free text that matches no option gets the generic nudge, compared with the localized
        // resource rather than a literal.
        var nudge = await RunAsync(Shop.Dm("U1", "m2", "what colours?"));
        Assert.Equal(await shop.Factory.WithServicesAsync(services => services.GetRequiredService<ILocalizationService>()
            .GetResourceAsync("Plugins.Misc.InstagramAutomation.Flow.Mismatch.NudgeGeneric")), Text(nudge, "text"));
        // No webhook for this answer: the task polls the conversation at Graph.
        await StandIns.PostAsync(shop.Graph, $"/_stub/accounts/{Shop.IgId}/conversations",
            new { user_id = "U1", message = "Large", created_time = MetaGraph.GraphState.FormatTime(DateTime.UtcNow.AddSeconds(1)) });
        var last = await RunAsync();
        Assert.Equal(("U1", "Thanks, here it is\nhttps://shop.example/catalog"), (Text(last, "recipient_id"), Text(last, "text")));

        await RunAsync(Shop.Comment("C2", "catalog", "U2"));
        // The message count once U2's flow has started; the opt-out and the later Yes must not add
        // to it.
        var sent = (await shop.SentAsync("messages")).Count;
        await RunAsync(Shop.Dm("U2", "m3", "Stop"));
        await RunAsync(Shop.Dm("U2", "m4", "Yes", "YES"));

        Assert.Equal(sent, (await shop.SentAsync("messages")).Count);
        // U1's conversation comes first because it was created first.
        Assert.Equal([ConversationStatus.Completed, ConversationStatus.OptedOut], (await shop.RowsAsync<SocialConversation>()).Select(conversation => conversation.Status));
        var optOuts = await StandIns.PostActionAsync(shop.Client, "/Admin/InstagramOptOut/List");
        Assert.Equal("U2", Text(Assert.Single(optOuts.Field("Data")!.AsArray()), "FromUser"));
    }

    [Fact]
    public async Task ApprovalRequestsReachTelegram_ApproveOrRejectThere_OrApproveInTheQueue_DecideWhatIsSent()
    {
        // autoApprove false holds every reply for a decision, so Graph receives nothing until one
        // is made.
        using var shop = await Shop.OpenAsync(Shop.SimpleKeyword(autoApprove: false));
        await shop.ConnectTelegramAsync();
        foreach (var user in new[] { "1", "2", "3" })
            await shop.WebhookAsync(Shop.Comment("C" + user, "price?", "U" + user));
        await shop.RunAsync();
        var ids = (await shop.RowsAsync<InstagramPendingReply>()).Select(row => row.Id).ToList();
        var requests = await shop.ChatAsync();
        // Each Telegram request carries approve and reject callbacks for one pending reply on its
        // first keyboard row, in the same order as the rows.
        Assert.Equal(ids.Select(id => $"apv:{id} rej:{id}"),
            requests.Select(request => string.Join(" ", request!["reply_markup"]!["inline_keyboard"]![0]!.AsArray().Select(button => Text(button, "callback_data")))));
        Assert.Empty(await shop.SentAsync("replies"));

        // A callback with a wrong secret header still gets 200 from the plugin's Telegram webhook,
        // but it must leave the first reply Pending.
        using var forged = new HttpRequestMessage(HttpMethod.Post, "/instagram/telegram/webhook")
        {
            Content = JsonContent.Create(new { update_id = 1, callback_query = new { id = "1", data = $"apv:{ids[0]}", from = new { username = "mallory" } } })
        };
        forged.Headers.Add("X-Telegram-Bot-Api-Secret-Token", "not-the-secret");
        Assert.Equal(HttpStatusCode.OK, (await shop.Client.SendAsync(forged)).StatusCode);
        Assert.Equal(PendingReplyStatus.Pending, (await shop.RowsAsync<InstagramPendingReply>())[0].Status);
        foreach (var (request, data) in requests.Zip([$"apv:{ids[0]}", $"rej:{ids[1]}"]))
        {
            var press = await StandIns.PostAsync(shop.Factory.OutsideServers.TelegramAddress, $"/_stub/bots/{Shop.Bot}/press",
                new { chat_id = Shop.Chat, message_id = (long)request["message_id"], data });
            Assert.Equal(200, (int)press["webhook_status"]);
        }
        // The third reply is approved from the admin queue instead, which leaves its Telegram
        // message untouched.
        var approved = await StandIns.PostActionAsync(shop.Client, "/Admin/InstagramApprovalQueue/Approve", new Dictionary<string, string> { ["id"] = ids[2].ToString() });
        Assert.True((bool)approved.Field("success"));
        await shop.RunAsync();

        Assert.Equal([PendingReplyStatus.Sent, PendingReplyStatus.Rejected, PendingReplyStatus.Sent], (await shop.RowsAsync<InstagramPendingReply>()).Select(row => row.Status));
        Assert.Equal(["C1", "C3"], (await shop.SentAsync("replies")).Select(reply => Text(reply, "comment_id")));
        Assert.Equal(["C1", "C3"], (await shop.SentAsync("messages")).Select(message => Text(message, "comment_id")));
        var chat = await shop.ChatAsync();
        // Both pressed requests are edited to show the decision and the default presser
        // stand_in_user, because the press sent no from. Their buttons are removed.
        Assert.Equal(["✅ Approved by stand_in_user", "❌ Rejected by stand_in_user"], chat.Take(2).Select(message => Text(message, "text")));
        Assert.All(chat.Take(2), message => Assert.Null(message["reply_markup"]));
        Assert.NotNull(chat[2]["reply_markup"]);
    }

    [Fact]
    public async Task ARefusedSendIsRetriedThenFailedWithATelegramAlert_AndTheCooldownAndTheHourlyCapDeferSends()
    {
        // Only one attempt is allowed, so the second refusal turns a retrying row into Failed.
        using var shop = await Shop.OpenAsync(Shop.FlowKeyword(), new() { ["MaxPendingReplyAttempts"] = "1" });
        await shop.ConnectTelegramAsync();
        // Moves every scheduled row's retry time a minute into the past, so the next run takes it.
        Task DueAsync() => shop.ChangeAsync<InstagramPendingReply>(row => row.NextRetryAtUtc != null, row => row.NextRetryAtUtc = DateTime.UtcNow.AddMinutes(-1));
        async Task<List<InstagramPendingReply>> RowsOfAsync(string user) => (await shop.RowsAsync<InstagramPendingReply>()).Where(row => row.FromUser == user).ToList();
        // Checks that a row waits in Retrying with the given attempt count and a retry time from
        // half a minute before to the given minutes after now. For 5/60 (5 seconds), that window
        // runs from about -25 to +5 seconds.
        static void Deferred(InstagramPendingReply row, int attempts, double minutes)
        {
            Assert.Equal((PendingReplyStatus.Retrying, attempts), (row.Status, row.Attempts));
            Assert.InRange((row.NextRetryAtUtc!.Value - DateTime.UtcNow).TotalMinutes, minutes - 0.5, minutes);
        }

        await shop.SaveTokenAsync("REVOKED-TOKEN"); // Graph refuses a token it does not know
        await shop.WebhookAsync(Shop.Comment("C1", "catalog", "U1"));
        await shop.RunAsync();
        // Every row for U1 is refused once and deferred by 5 minutes.
        Assert.All(await RowsOfAsync("U1"), row => Deferred(row, 1, 5));
        await DueAsync();
        await shop.RunAsync();
        // After the retry both rows are Failed with 2 attempts, the Telegram alert counts them,
        // and Graph received no message.
        Assert.All(await RowsOfAsync("U1"), row => Assert.Equal((PendingReplyStatus.Failed, 2), (row.Status, row.Attempts)));
        Assert.Empty(await shop.SentAsync("messages"));
        Assert.Contains(await shop.ChatAsync(), message => Text(message, "text").Contains("Failed replies: 2"));

        await shop.SaveTokenAsync("IG-TOKEN-1");
        await shop.WebhookAsync(Shop.Comment("C2", "catalog", "U2"));
        await shop.RunAsync();
        // U2's Yes comes right after U2's first message, so the next step waits out the recipient
        // cooldown. That is 5 seconds with 0 attempts, because a deferral is not counted as an
        // attempt.
        await shop.WebhookAsync(Shop.Dm("U2", "m1", "Yes", "YES"));
        await shop.RunAsync();
        Deferred((await RowsOfAsync("U2")).Last(), 0, 5 / 60.0); // the recipient's cooldown
        // The one allowed DM this hour was already used by U2's first message. Clearing the cached
        // entries under the cooldown prefix leaves the hourly cap as the only reason to defer,
        // this time by 5 minutes.
        await shop.ConfigureAsync(new() { ["MaxDmPerHourPerAccount"] = "1" });
        await shop.Factory.Services.GetRequiredService<IStaticCacheManager>().RemoveByPrefixAsync("Nop.Plugin.Misc.InstagramAutomation.Cooldown");
        await DueAsync();
        await shop.RunAsync();
        Deferred((await RowsOfAsync("U2")).Last(), 0, 5); // the account's hourly cap
        await shop.ConfigureAsync(new() { ["MaxDmPerHourPerAccount"] = "200" });
        await DueAsync();
        await shop.RunAsync();

        // Only U2's two flow messages were delivered; everything for U1 was refused.
        Assert.Equal(["Want the catalog?", "Which size?"], (await shop.SentAsync("messages")).Select(message => Text(message, "text")));
    }

    [Fact]
    public async Task TokenRefreshReaskClosingExpiryDigestAndLogPurge_HappenOnRunsWhenDue_AndNothingWithTheMasterSwitchOff()
    {
        // Formats now plus the given hours as HH:mm: At(6) puts the digest six hours ahead, and
        // At(-0.05) three minutes back.
        static string At(double hours) => DateTime.UtcNow.AddHours(hours).ToString("HH:mm");
        using var shop = await Shop.OpenAsync(Shop.FlowKeyword(autoApprove: false), new()
        {
            ["TaskMasterEnabled"] = "false", ["AutoApproveByDefault"] = "true", ["FlowMessageCooldownSeconds"] = "0", ["DigestScheduleModeId"] = "1", ["DigestTimeOfDay"] = At(6)
        });
        // Counts mail files written to the shop's mail directory, giving 0 before the directory
        // exists.
        int Mails() => Directory.Exists(shop.MailDirectory) ? Directory.GetFiles(shop.MailDirectory).Length : 0;
        Task ChangeAsync(string user, Action<SocialConversation> change) => shop.ChangeAsync(conversation => conversation.FromUser == user, change);

        await shop.WebhookAsync(Shop.Comment("C1", "catalog", "U1"));
        await shop.RunAsync();
        Assert.Equal(InstagramEventStatus.Received, (InstagramEventStatus)Assert.Single(await shop.RowsAsync<InstagramEvent>()).StatusId);
        Assert.Empty(await shop.SentAsync("messages"));
        Assert.Empty(await shop.SentAsync("refreshes"));

        await shop.ConfigureAsync(new() { ["TaskMasterEnabled"] = "true" });
        await shop.RunAsync(); // the flow starts; the token saved without an expiry is refreshed
        await shop.ChangeAsync<SocialToken>(_ => true, token => token.ExpiresAtUtc = DateTime.UtcNow.AddDays(5));
        await ChangeAsync("U1", conversation => conversation.LastInteractionAtUtc = DateTime.UtcNow.AddMinutes(-31));
        await shop.RunAsync(); // refreshed within the 10-day threshold; U1, silent past the step's 30 minutes, is re-asked
        await shop.RunAsync(); // the re-ask goes out; the token now lasts 60 days
        // The re-ask time lives inside ContextJson, so the state is parsed, backdated 31 minutes
        // and written back instead of being set on a column.
        await ChangeAsync("U1", conversation =>
        {
            var state = FlowConversationState.Parse(conversation.ContextJson, conversation.StepKey);
            state.LastReaskAtUtc = DateTime.UtcNow.AddMinutes(-31);
            conversation.ContextJson = state.Serialize();
        });
        await shop.RunAsync(); // no re-ask left: closed with the step's closing text
        // Two refreshes, first for the missing expiry and then for the 5 days left, and no digest
        // mail yet.
        Assert.Equal(2, (await shop.SentAsync("refreshes")).Count);
        Assert.Equal(0, Mails());

        await shop.ConfigureAsync(new() { ["AutoApproveByDefault"] = "false" });
        await shop.WebhookAsync(Shop.Comment("C2", "catalog", "U2"));
        await shop.RunAsync(); // U2's replies await approval: the digest has new content
        // All three texts are U1's: the start, the re-ask and the closing. U2's first message is
        // held for approval.
        Assert.Equal(["Want the catalog?", "Still there?", "Bye for now"], (await shop.SentAsync("messages")).Select(message => Text(message, "text")));
        Assert.Equal(1, Mails());
        await ChangeAsync("U2", conversation => conversation.ExpiresAtUtc = DateTime.UtcNow.AddMinutes(-1));
        await shop.RunAsync(); // U2's conversation expires; the digest is unchanged and not due
        Assert.Equal(1, Mails());
        await shop.ConfigureAsync(new() { ["DigestTimeOfDay"] = At(-0.05) });
        await shop.RunAsync(); // the daily digest is due

        Assert.Equal(2, Mails());
        Assert.Equal([ConversationStatus.Completed, ConversationStatus.Expired], (await shop.RowsAsync<SocialConversation>()).Select(conversation => conversation.Status));

        // Each scope purges its own old log entries by its own retention: store 1 keeps them 60 days, the shared scope 30.
        await shop.Factory.WithServicesAsync(async services =>
        {
            await services.GetRequiredService<ISettingService>().SaveSettingAsync(new InstagramAutomationSettings { EventLogRetentionDays = 60 }, settings => settings.EventLogRetentionDays, storeId: 1);
            return true;
        });
        // Every entry is made 40 days old: past the 30-day shared retention but within store 1's
        // 60 days.
        await shop.ChangeAsync<SocialEventLog>(_ => true, entry => entry.CreatedOnUtc = DateTime.UtcNow.AddDays(-40));
        // Entries exist for both scopes before the run, so the purge is checked on each.
        Assert.Equal([0, 1], (await shop.RowsAsync<SocialEventLog>()).Select(entry => entry.StoreId).Distinct().Order());
        await shop.RunAsync();
        // Entries newer than a day, written during this run, are left out so that only the
        // backdated ones are checked.
        var old = (await shop.RowsAsync<SocialEventLog>()).Where(entry => entry.CreatedOnUtc < DateTime.UtcNow.AddDays(-1)).ToList();
        Assert.NotEmpty(old);
        Assert.All(old, entry => Assert.Equal(1, entry.StoreId));
    }
}

/*
 * Drives the plugin end to end through the Shop harness to pin its automation rules. Signed or
 * mis-signed webhook posts are judged by the InstagramEvent rows they leave. Repeated comment and
 * message deliveries are replayed and the job is run to count replies, messages and nudges. A
 * pending reply row is rewritten to be due, so each run advances its retry schedule by one
 * attempt.
 */
using System.Net;
using System.Text.Json.Nodes;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests.Automation;

/// <summary>
/// The rules the automation jobs rest on: the webhook's signature and time window, deduplication, the retry backoff.
/// </summary>
public class AutomationRuleTests
{
    [Fact]
    public async Task Signature_IsTheHmacSha256OfTheRawBodyWithTheSavedSecret_PrefixAndHexInEitherCase()
    {
        using var shop = new Shop();
        var entry = 0;
        // Each post carries a fresh id (e1, e2, ...) because entry is incremented first, so the
        // stored ids show exactly which posts got through; sign, when given, replaces the default
        // signature.
        Task<HttpStatusCode> PostAsync(Func<string, string> sign = null) => shop.WebhookAsync(Shop.Entries(new { id = "e" + ++entry, time = Shop.Now }), sign);

        Assert.Equal(HttpStatusCode.Forbidden, await PostAsync()); // no secret saved yet
        await shop.SaveSecretAsync();
        Assert.Equal(HttpStatusCode.OK, await PostAsync());
        // Dropping the first seven characters of Sign's result leaves the bare digest, which is
        // re-prefixed in upper case here and upper-cased on the next line.
        Assert.Equal(HttpStatusCode.OK, await PostAsync(body => "SHA256=" + Shop.Sign(body)[7..]));
        Assert.Equal(HttpStatusCode.OK, await PostAsync(body => "sha256=" + Shop.Sign(body)[7..].ToUpperInvariant()));
        Assert.Equal(HttpStatusCode.Forbidden, await PostAsync(body => Shop.Sign(body, "another-secret")));
        Assert.Equal(HttpStatusCode.Forbidden, await PostAsync(body => Shop.Sign(body + " ")));
        Assert.Equal(HttpStatusCode.Forbidden, await PostAsync(body => Shop.Sign(body)[7..]));
        Assert.Equal(HttpStatusCode.Forbidden, await PostAsync(_ => null));

        // Only e2 to e4 are stored: e1 came before the secret was saved and e5 to e8 were refused,
        // so a refused post leaves no event row.
        Assert.Equal(["e2", "e3", "e4"], (await shop.RowsAsync<InstagramEvent>()).Select(stored => (string)JsonNode.Parse(stored.RawJson)!["id"]));
    }

    [Fact]
    public async Task Window_EntriesMoreThanTenMinutesOld_InSecondsMillisecondsOrText_AreDropped()
    {
        using var shop = new Shop();
        await shop.SaveSecretAsync();
        var now = Shop.Now;

        // 660 seconds is eleven minutes and 540 is nine, so each pair straddles the ten-minute
        // window; the same instants also go as milliseconds and as text, and an entry with no time
        // is kept.
        Assert.Equal(HttpStatusCode.OK, await shop.WebhookAsync(Shop.Entries(
            new { id = "old", time = (object)(now - 660) }, new { id = "recent", time = (object)(now - 540) },
            new { id = "old-ms", time = (object)((now - 660) * 1000) }, new { id = "recent-ms", time = (object)((now - 540) * 1000) },
            new { id = "old-text", time = (object)(now - 660).ToString() }, new { id = "recent-text", time = (object)(now - 540).ToString() },
            new { id = "no-time" })));

        Assert.Equal(["recent", "recent-ms", "recent-text", "no-time"], (await shop.RowsAsync<InstagramEvent>()).Select(stored => (string)JsonNode.Parse(stored.RawJson)!["id"]));
    }

    [Fact]
    public async Task Dedup_ACommentDeliveredTwiceIsAnsweredOnce_AndAMessageIdIsHandledOnce()
    {
        using var shop = await Shop.OpenAsync(Shop.FlowKeyword());
        async Task<int> NudgesAfterAsync(params object[] webhooks)
        {
            foreach (var webhook in webhooks)
                await shop.WebhookAsync(webhook);
            await shop.RunAsync();
            // Nudges are the pending replies tied to no comment, so this counts only those raised
            // by direct messages.
            return (await shop.RowsAsync<InstagramPendingReply>()).Count(row => row.CommentId == null);
        }

        // Comment C1 arrives twice, a minute apart; both deliveries are stored as events, yet only
        // one reply and one message go out.
        await NudgesAfterAsync(Shop.Comment("C1", "catalog", "U1", Shop.Now - 60), Shop.Comment("C1", "catalog", "U1"));
        Assert.Equal(2, (await shop.RowsAsync<InstagramEvent>()).Count);
        Assert.Single(await shop.SentAsync("replies"));
        Assert.Single(await shop.SentAsync("messages"));
        // An unmatched answer is nudged; the same message id again (a new delivery) is not, another id is.
        Assert.Equal(1, await NudgesAfterAsync(Shop.Dm("U1", "m1", "hello", time: Shop.Now - 60), Shop.Dm("U1", "m1", "hello")));
        Assert.Equal(2, await NudgesAfterAsync(Shop.Dm("U1", "m2", "hello")));
    }

    [Fact]
    public async Task Backoff_Is5MinutesDoubledPerAttemptUpToADay_AndTheReplyFailsOnceAttemptsExceedTheMaximum()
    {
        using var shop = await Shop.OpenAsync(Shop.SimpleKeyword(), new() { ["MaxPendingReplyAttempts"] = "12" });
        await shop.SaveTokenAsync("REVOKED-TOKEN");
        await shop.WebhookAsync(Shop.Comment("C1", "price?", "U1"));
        // Sets the single pending reply to the given attempt count with a retry time a minute in
        // the past, so the next run treats it as due.
        Task DueAfterAsync(int attempts) =>
            shop.ChangeAsync<InstagramPendingReply>(_ => true, row => (row.Attempts, row.NextRetryAtUtc) = (attempts, DateTime.UtcNow.AddMinutes(-1)));

        await shop.RunAsync();
        // The delay is 5 minutes doubled per attempt: attempt 9 gives 5 × 2^8 = 1280 minutes,
        // while attempt 10 would give 2560 and is capped at 1440, one day.
        foreach (var (attempt, minutes) in new[] { (1, 5), (2, 10), (3, 20), (9, 1280), (10, 1440), (12, 1440) })
        {
            if (attempt > 1)
            {
                await DueAfterAsync(attempt - 1);
                await shop.RunAsync();
            }
            var row = Assert.Single(await shop.RowsAsync<InstagramPendingReply>());
            Assert.Equal((PendingReplyStatus.Retrying, attempt), (row.Status, row.Attempts));
            Assert.InRange((row.NextRetryAtUtc!.Value - DateTime.UtcNow).TotalMinutes, minutes - 1, minutes);
        }
        await DueAfterAsync(12);
        await shop.RunAsync();

        var failed = Assert.Single(await shop.RowsAsync<InstagramPendingReply>());
        // With the maximum set to 12 above, the thirteenth attempt marks the reply Failed and
        // clears its retry time.
        Assert.Equal((PendingReplyStatus.Failed, 13, (DateTime?)null), (failed.Status, failed.Attempts, failed.NextRetryAtUtc));
    }
}

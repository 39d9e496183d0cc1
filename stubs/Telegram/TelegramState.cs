// Stand-in for the Telegram Bot API: its state in memory (bots, chats' messages with their edits, callbacks, webhooks).
using System.Text.Json.Nodes;

namespace Telegram;

public record TelegramWebhook(string Url, string SecretToken, List<string> AllowedUpdates);

public record TelegramEdit(string Text, JsonNode ReplyMarkup, long Date);

public record AnsweredCallback(string CallbackQueryId, string Text, bool ShowAlert, long Date);

public record PressedButton(long UpdateId, string CallbackQueryId, string ChatId, long MessageId, string Data, int WebhookStatus);

public class TelegramMessage
{
    public long MessageId { get; set; }
    public string ChatId { get; set; }
    /// <summary>The text and keyboard as sent; Text and ReplyMarkup are the current ones.</summary>
    public string SentText { get; set; }
    public JsonNode SentReplyMarkup { get; set; }
    public string Text { get; set; }
    public string ParseMode { get; set; }
    public JsonNode ReplyMarkup { get; set; }
    public long Date { get; set; }
    public long? EditDate { get; set; }
    /// <summary>Each edit's new text and keyboard, in order; the message shows the last one.</summary>
    public List<TelegramEdit> Edits { get; set; } = [];
}

public class TelegramBot
{
    public string Token { get; set; }
    public long Id => long.Parse(Token.Split(':')[0]);
    public string Username { get; set; }
    public TelegramWebhook Webhook { get; set; }
    public Dictionary<string, List<TelegramMessage>> Chats { get; set; } = [];
    public List<AnsweredCallback> Callbacks { get; set; } = [];
    public List<PressedButton> Presses { get; set; } = [];
}

/// <summary>
/// Everything the stand-in knows; every access holds the lock on this object.
/// </summary>
public class TelegramState
{
    private long _lastId;

    public Dictionary<string, TelegramBot> Bots { get; } = [];

    /// <summary>
    /// The handler that delivers updates to webhooks; null means the network, accepting a self-made certificate
    /// for loopback addresses only.
    /// </summary>
    public HttpMessageHandler WebhookHandler { get; set; }

    public long NewId() => Interlocked.Increment(ref _lastId);

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
}

// Stand-in for the Telegram Bot API: sendMessage, answerCallbackQuery, editMessageText and setWebhook at /bot{token}/{method},
// answered from TelegramState, plus a drive/inspect API under /_stub/ (register a bot, list what it holds, press an inline button).
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Telegram;

public static class TelegramServer
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    // Webhooks are posted over the network; a self-made certificate is accepted for loopback addresses only.
    private static readonly HttpClient Network = new(new HttpClientHandler
    {
        ServerCertificateCustomValidationCallback = (request, _, _, errors) =>
            errors == System.Net.Security.SslPolicyErrors.None || request.RequestUri!.IsLoopback
    });

    private record BotIn(string Token, string Username);

    private record UserIn(long Id, string Username, string FirstName);

    private record PressIn(string ChatId, long MessageId, string Data, UserIn From);

    /// <summary>
    /// Builds the server on <paramref name="url"/> (e.g. http://127.0.0.1:5451; port 0 picks a free port).
    /// </summary>
    public static WebApplication Build(string url, TelegramState state)
    {
        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.WebHost.UseKestrelCore().UseUrls(url);
        builder.Services.AddRoutingCore();
        var app = builder.Build();
        Map(app, state);
        return app;
    }

    public static void Map(IEndpointRouteBuilder app, TelegramState state)
    {
        app.MapPost("/bot{token}/{method}", async (HttpContext http, string token, string method) =>
        {
            JsonObject body;
            try
            {
                body = http.Request.HasJsonContentType() ? await JsonNode.ParseAsync(http.Request.Body) as JsonObject ?? [] : [];
            }
            catch (JsonException)
            {
                return Fail(400, "Bad Request: can't parse JSON");
            }
            lock (state)
            {
                if (!state.Bots.TryGetValue(token, out var bot))
                    return Fail(401, "Unauthorized");
                return method switch
                {
                    "sendMessage" => SendMessage(state, bot, body),
                    "answerCallbackQuery" => AnswerCallbackQuery(bot, body),
                    "editMessageText" => EditMessageText(bot, body),
                    "setWebhook" => SetWebhook(bot, body),
                    _ => Fail(404, "Not Found")
                };
            }
        });

        app.MapPost("/_stub/bots", async (HttpContext http) =>
        {
            var input = await http.Request.ReadFromJsonAsync<BotIn>(Json);
            if (input?.Token == null || !Regex.IsMatch(input.Token, @"^\d+:[\w-]+$"))
                return Results.BadRequest("token must look like 123456:ABC-def");
            lock (state)
            {
                if (!state.Bots.TryGetValue(input.Token, out var bot))
                    state.Bots[input.Token] = bot = new TelegramBot { Token = input.Token };
                bot.Username = input.Username ?? bot.Username ?? "stand_in_bot";
                return Results.Json(bot, Json);
            }
        });
        app.MapGet("/_stub/bots/{token}", (string token) =>
        {
            lock (state)
                return state.Bots.TryGetValue(token, out var bot) ? Results.Json(bot, Json) : Results.NotFound();
        });

        // Presses an inline button of a message: posts the callback_query update to the webhook with its secret, as Telegram does.
        app.MapPost("/_stub/bots/{token}/press", async (HttpContext http, string token) =>
        {
            var input = await http.Request.ReadFromJsonAsync<PressIn>(Json);
            TelegramWebhook webhook;
            JsonObject update;
            string queryId;
            lock (state)
            {
                if (!state.Bots.TryGetValue(token, out var bot))
                    return Results.NotFound("no such bot");
                var message = bot.Chats.GetValueOrDefault(input?.ChatId ?? "")?.FirstOrDefault(found => found.MessageId == input.MessageId);
                if (message == null)
                    return Results.NotFound("no such message");
                if (!Buttons(message.ReplyMarkup).Any(button => (string)button?["callback_data"] == input.Data))
                    return Results.BadRequest("the message has no inline button with this callback_data");
                if (bot.Webhook == null)
                    return Results.Conflict("no webhook is set");
                webhook = bot.Webhook;
                queryId = state.NewId().ToString();
                var from = input.From ?? new UserIn(1000001, "stand_in_user", "Stand-in");
                update = new JsonObject
                {
                    ["update_id"] = state.NewId(),
                    ["callback_query"] = new JsonObject
                    {
                        ["id"] = queryId,
                        ["from"] = new JsonObject { ["id"] = from.Id, ["is_bot"] = false, ["first_name"] = from.FirstName, ["username"] = from.Username },
                        ["message"] = MessageJson(bot, message),
                        ["chat_instance"] = "-" + message.ChatId.TrimStart('-', '@'),
                        ["data"] = input.Data
                    }
                };
                bot.Presses.Add(new PressedButton((long)update["update_id"], queryId, message.ChatId, message.MessageId, input.Data, 0));
            }

            // Sends the update once and records the status. Telegram retries a webhook delivery
            // that fails, but this code does not. It also sends the callback_query whatever
            // allowed_updates the webhook was set with, which Telegram would honour.
            using var request = new HttpRequestMessage(HttpMethod.Post, webhook.Url)
            {
                Content = new StringContent(update.ToJsonString(), Encoding.UTF8, "application/json")
            };
            if (!string.IsNullOrEmpty(webhook.SecretToken))
                request.Headers.Add("X-Telegram-Bot-Api-Secret-Token", webhook.SecretToken);
            var client = state.WebhookHandler == null ? Network : new HttpClient(state.WebhookHandler, disposeHandler: false);
            using var response = await client.SendAsync(request);
            var status = (int)response.StatusCode;
            lock (state)
            {
                var presses = state.Bots[token].Presses;
                var index = presses.FindIndex(press => press.CallbackQueryId == queryId);
                presses[index] = presses[index] with { WebhookStatus = status };
            }
            return Results.Json(new { update, webhook_status = status }, Json);
        });
    }

    private static IResult SendMessage(TelegramState state, TelegramBot bot, JsonObject body)
    {
        var chatId = ChatId(body);
        var text = (string)body["text"];
        if (string.IsNullOrEmpty(chatId))
            return Fail(400, "Bad Request: chat_id is empty");
        if (string.IsNullOrEmpty(text))
            return Fail(400, "Bad Request: message text is empty");
        if (CheckText(text, (string)body["parse_mode"]) is { } textError)
            return textError;
        if (CheckKeyboard(body["reply_markup"]) is { } keyboardError)
            return keyboardError;

        // Any chat_id is accepted, and the chat is created on the first send. Telegram answers
        // "chat not found" for a chat the bot cannot reach.
        var message = new TelegramMessage
        {
            MessageId = state.NewId(), ChatId = chatId, SentText = text, SentReplyMarkup = body["reply_markup"]?.DeepClone(),
            Text = text, ParseMode = (string)body["parse_mode"], ReplyMarkup = body["reply_markup"]?.DeepClone(), Date = TelegramState.Now()
        };
        if (!bot.Chats.TryGetValue(chatId, out var messages))
            bot.Chats[chatId] = messages = [];
        messages.Add(message);
        return Ok(MessageJson(bot, message));
    }

    private static IResult AnswerCallbackQuery(TelegramBot bot, JsonObject body)
    {
        var id = (string)body["callback_query_id"];
        if (!bot.Presses.Any(press => press.CallbackQueryId == id) || bot.Callbacks.Any(answered => answered.CallbackQueryId == id))
            return Fail(400, "Bad Request: query is too old and response timeout expired or query ID is invalid");
        bot.Callbacks.Add(new AnsweredCallback(id, (string)body["text"], (bool?)body["show_alert"] ?? false, TelegramState.Now()));
        return Ok(true);
    }

    private static IResult EditMessageText(TelegramBot bot, JsonObject body)
    {
        var text = (string)body["text"];
        // Only chat_id with message_id is handled; Telegram also accepts inline_message_id for
        // messages sent through inline mode.
        var messageId = body["message_id"]?.GetValueKind() == JsonValueKind.Number ? (long)body["message_id"] : 0;
        var message = bot.Chats.GetValueOrDefault(ChatId(body) ?? "")?.FirstOrDefault(found => found.MessageId == messageId);
        if (message == null)
            return Fail(400, "Bad Request: message to edit not found");
        if (string.IsNullOrEmpty(text))
            return Fail(400, "Bad Request: message text is empty");
        if (CheckText(text, (string)body["parse_mode"]) is { } textError)
            return textError;
        if (CheckKeyboard(body["reply_markup"]) is { } keyboardError)
            return keyboardError;
        if (text == message.Text && JsonNode.DeepEquals(body["reply_markup"], message.ReplyMarkup))
            return Fail(400, "Bad Request: message is not modified: specified new message content and reply markup are exactly the same as a current content and reply markup of the message");

        // As in Telegram, an edit without reply_markup removes the inline keyboard.
        message.Text = text;
        message.ParseMode = (string)body["parse_mode"];
        message.ReplyMarkup = body["reply_markup"]?.DeepClone();
        message.EditDate = TelegramState.Now();
        message.Edits.Add(new TelegramEdit(text, message.ReplyMarkup?.DeepClone(), message.EditDate.Value));
        return Ok(MessageJson(bot, message));
    }

    private static IResult SetWebhook(TelegramBot bot, JsonObject body)
    {
        var url = (string)body["url"];
        var secret = (string)body["secret_token"];
        if (string.IsNullOrEmpty(url))
        {
            bot.Webhook = null;
            return Ok(true, "Webhook was deleted");
        }
        // Only the scheme is checked; Telegram also limits webhook ports to 443, 80, 88 and 8443.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Scheme != "https")
            return Fail(400, "Bad Request: bad webhook: An HTTPS URL must be provided for webhook");
        if (secret != null && !Regex.IsMatch(secret, "^[A-Za-z0-9_-]{1,256}$"))
            return Fail(400, "Bad Request: secret token contains unallowed characters");
        var allowed = body["allowed_updates"] is JsonArray array ? array.Select(item => (string)item).ToList() : null;
        bot.Webhook = new TelegramWebhook(url, secret, allowed);
        return Ok(true, "Webhook was set");
    }

    /// <summary>
    /// Telegram's HTML parse mode: only its tags, balanced, and "&amp;" only in entities.
    /// </summary>
    private static IResult CheckText(string text, string parseMode)
    {
        // Counts the raw text with its tags; Telegram applies the 4096-character limit after
        // entity parsing.
        if (text.Length > 4096)
            return Fail(400, "Bad Request: message is too long");
        if (!string.Equals(parseMode, "HTML", StringComparison.OrdinalIgnoreCase))
            return null;
        var open = new Stack<string>();
        foreach (Match match in Regex.Matches(text, @"<(/?)([a-zA-Z-]*)[^>]*>|<|&(?!(lt|gt|amp|quot|#\d+|#x[0-9a-fA-F]+);)"))
        {
            var tag = match.Groups[2].Value.ToLowerInvariant();
            if (match.Value == "<" || match.Value == "&" || tag is not ("b" or "strong" or "i" or "em" or "u" or "ins" or "s" or "strike" or "del"
                    or "span" or "tg-spoiler" or "a" or "code" or "pre" or "blockquote" or "tg-emoji"))
                return Fail(400, $"Bad Request: can't parse entities: unsupported start tag or character \"{match.Value}\" at byte offset {match.Index}");
            if (match.Groups[1].Value == "")
                open.Push(tag);
            else if (open.Count == 0 || open.Pop() != tag)
                return Fail(400, $"Bad Request: can't parse entities: unexpected end tag at byte offset {match.Index}");
        }
        return open.Count == 0 ? null : Fail(400, $"Bad Request: can't parse entities: can't find end tag corresponding to start tag \"{open.Peek()}\"");
    }

    private static IResult CheckKeyboard(JsonNode markup)
    {
        if (markup == null)
            return null;
        if (markup["inline_keyboard"] is not JsonArray rows || rows.Any(row => row is not JsonArray))
            return Fail(400, "Bad Request: can't parse reply keyboard markup JSON object");
        foreach (var button in Buttons(markup))
        {
            if (string.IsNullOrEmpty((string)button?["text"]))
                return Fail(400, "Bad Request: text buttons are unallowed in the inline keyboard");
            var data = (string)button["callback_data"];
            if (data != null && (data.Length == 0 || Encoding.UTF8.GetByteCount(data) > 64))
                return Fail(400, "Bad Request: BUTTON_DATA_INVALID");
        }
        return null;
    }

    private static IEnumerable<JsonNode> Buttons(JsonNode markup) =>
        (markup?["inline_keyboard"] as JsonArray ?? []).OfType<JsonArray>().SelectMany(row => row);

    /// <summary>
    /// chat_id may be a number or a string (e.g. "@channel").
    /// </summary>
    private static string ChatId(JsonObject body) => body["chat_id"]?.GetValueKind() switch
    {
        JsonValueKind.Number => body["chat_id"].ToJsonString(),
        JsonValueKind.String => (string)body["chat_id"],
        _ => null
    };

    private static JsonObject MessageJson(TelegramBot bot, TelegramMessage message)
    {
        JsonNode chatId = long.TryParse(message.ChatId, out var number) ? number : message.ChatId;
        var json = new JsonObject
        {
            ["message_id"] = message.MessageId,
            ["from"] = new JsonObject { ["id"] = bot.Id, ["is_bot"] = true, ["first_name"] = bot.Username, ["username"] = bot.Username },
            ["chat"] = new JsonObject { ["id"] = chatId, ["type"] = number > 0 ? "private" : "supergroup" },
            ["date"] = message.Date,
            ["text"] = message.Text
        };
        if (message.EditDate != null)
            json["edit_date"] = message.EditDate;
        if (message.ReplyMarkup != null)
            json["reply_markup"] = message.ReplyMarkup.DeepClone();
        return json;
    }

    private static IResult Ok(object result, string description = null) =>
        Results.Json(new { ok = true, result, description }, Json);

    private static IResult Fail(int code, string description) =>
        Results.Json(new { ok = false, error_code = code, description }, Json, statusCode: code);
}

/*
 * Wraps HTTP calls to the Meta Graph API for Instagram and Facebook accounts: checking and
 * refreshing tokens, managing webhook subscriptions, replying to comments, sending direct and
 * private-reply messages, and reading media and conversation threads. Each public method picks a
 * host from the platform and an API version, falling back to a configured default. It then builds
 * a relative path and goes through GetAsync or PostFormAsync, which parse the body into a
 * JsonDocument and turn non-success status codes into MetaGraphException. TestConnectionAsync and
 * the subscription methods catch that exception and return failure results, while the token
 * refresh, messaging and reading methods let it reach the caller. The only state is the client
 * factory, so calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Nop.Plugin.Misc.InstagramAutomation.Domain;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Graph;

/// <summary>
/// Low-level Meta Graph API client using a named HttpClient from the HttpClient factory.
/// </summary>
public class MetaGraphService : IMetaGraphService
{
    /// <summary>
    /// GetHost sends only SocialPlatform.Instagram here; RefreshLongLivedTokenAsync uses this host
    /// directly whatever the account's platform.
    /// </summary>
    private const string INSTAGRAM_HOST = "https://graph.instagram.com";
    /// <summary>
    /// Every platform value other than Instagram resolves to this host.
    /// </summary>
    private const string FACEBOOK_HOST = "https://graph.facebook.com";

    /// <summary>
    /// Clients are created from the factory on each request rather than held in a field, so no
    /// HttpClient instance is shared between calls of this service.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;

    #region Ctor

    public MetaGraphService(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Any enum value other than Instagram, including values added later, maps to the Facebook
    /// host.
    /// </summary>
    private static string GetHost(SocialPlatform platform)
    {
        return platform == SocialPlatform.Instagram ? INSTAGRAM_HOST : FACEBOOK_HOST;
    }

    /// <summary>
    /// A null, empty or whitespace-only version falls back to the plugin default; any other value
    /// is used exactly as given, without trimming, as the first path segment.
    /// </summary>
    private static string GetVersion(string graphApiVersion)
    {
        return !string.IsNullOrWhiteSpace(graphApiVersion)
            ? graphApiVersion
            : InstagramAutomationDefaults.GraphApiVersion;
    }

    /// <summary>
    /// Issues a GET request and returns the raw JSON document, throwing on Graph API errors.
    /// </summary>
    private async Task<JsonDocument> GetAsync(string host, string relativeUrl, string accessToken)
    {
        // The named client picks up whatever handlers and settings are registered under that name;
        // it is not disposed here because the factory owns its handler lifetime.
        var client = _httpClientFactory.CreateClient(InstagramAutomationDefaults.MetaGraphHttpClientName);

        // The URL is host plus a single slash plus the relative path, so callers pass paths that
        // start with the version segment and carry no leading slash.
        using var request = new HttpRequestMessage(HttpMethod.Get, $"{host}/{relativeUrl}");
        // A blank token sends no Authorization header; the token refresh call relies on this by
        // passing null and putting the token in the query string instead.
        if (!string.IsNullOrWhiteSpace(accessToken))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        using var response = await client.SendAsync(request);
        // The body is read before the status check so that an error envelope is available to
        // ThrowFromError.
        var content = await response.Content.ReadAsStringAsync();

        // An empty body becomes an empty object so later TryGetProperty lookups simply find
        // nothing; a non-JSON body makes JsonDocument.Parse throw JsonException, which is not a
        // MetaGraphException and so passes through the callers' catch blocks.
        var document = string.IsNullOrWhiteSpace(content)
            ? JsonDocument.Parse("{}")
            : JsonDocument.Parse(content);

        // ThrowFromError always throws, so on a failing status the document is never returned.
        if (!response.IsSuccessStatusCode)
            ThrowFromError(document, (int)response.StatusCode);

        // The caller owns the returned document; every caller here disposes it with a using
        // declaration.
        return document;
    }

    /// <summary>
    /// Issues a form-encoded POST request and returns the raw JSON document, throwing on Graph API errors.
    /// </summary>
    private async Task<JsonDocument> PostFormAsync(string host, string relativeUrl, IDictionary<string, string> form)
    {
        // No Authorization header is set on POSTs; callers put the token in the form as
        // access_token instead.
        var client = _httpClientFactory.CreateClient(InstagramAutomationDefaults.MetaGraphHttpClientName);

        // FormUrlEncodedContent percent-encodes keys and values, so the JSON strings for recipient
        // and message travel as ordinary form fields.
        using var content = new FormUrlEncodedContent(form);
        using var response = await client.PostAsync($"{host}/{relativeUrl}", content);

        var responseContent = await response.Content.ReadAsStringAsync();

        var document = string.IsNullOrWhiteSpace(responseContent)
            ? JsonDocument.Parse("{}")
            : JsonDocument.Parse(responseContent);

        if (!response.IsSuccessStatusCode)
            ThrowFromError(document, (int)response.StatusCode);

        return document;
    }

    /// <summary>
    /// Parses a Graph API error envelope (<c>{"error":{...}}</c>) and throws a <see cref="MetaGraphException"/>.
    /// </summary>
    private static void ThrowFromError(JsonDocument document, int httpStatusCode)
    {
        // With an envelope, a body like {"error":{"message":"Invalid token","code":190}} yields
        // message "Invalid token", code 190, subcode 0 and null trace id and type; without one, a
        // 502 yields "Meta Graph API returned HTTP 502".
        if (document.RootElement.TryGetProperty("error", out var error))
        {
            // A missing message falls back to a generic text so the exception always carries some
            // message.
            var message = error.TryGetProperty("message", out var msg) ? msg.GetString() : "Meta Graph API error";
            // A missing code, or a number that does not fit an Int32, becomes 0; the subcode below
            // follows the same rule.
            var code = error.TryGetProperty("code", out var codeEl) && codeEl.TryGetInt32(out var codeVal) ? codeVal : 0;
            var subcode = error.TryGetProperty("error_subcode", out var subEl) && subEl.TryGetInt32(out var subVal)
                ? subVal
                : 0;
            var fbtrace = error.TryGetProperty("fbtrace_id", out var fb) ? fb.GetString() : null;
            var type = error.TryGetProperty("type", out var ty) ? ty.GetString() : null;

            throw new MetaGraphException(message, code, subcode, fbtrace, type);
        }

        throw new MetaGraphException($"Meta Graph API returned HTTP {httpStatusCode}");
    }

    #endregion

    #region Account / Token

    /// <summary>
    /// Validates an access token by fetching the account profile.
    /// </summary>
    public async Task<MetaConnectionResult> TestConnectionAsync(SocialPlatform platform, string accessToken,
        string graphApiVersion = null)
    {
        // A blank token is rejected without any HTTP call and reported as a failure result rather
        // than an exception.
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            return new MetaConnectionResult
            {
                Success = false,
                ErrorMessage = "The access token is empty."
            };
        }

        var host = GetHost(platform);
        var version = GetVersion(graphApiVersion);

        try
        {
            // Instagram profiles expose a username field while Facebook accounts expose name, so
            // the requested field list differs by platform.
            var fields = platform == SocialPlatform.Instagram ? "id,username" : "id,name";
            var path = $"{version}/me?fields={fields}";

            using var document = await GetAsync(host, path, accessToken);
            var root = document.RootElement;

            var externalId = root.TryGetProperty("id", out var idEl) ? idEl.GetString() : null;
            // The username property is preferred and name is the fallback, so for Facebook
            // accounts the display name ends up in Username.
            var username = root.TryGetProperty("username", out var nameEl)
                ? nameEl.GetString()
                : root.TryGetProperty("name", out var nameFb)
                    ? nameFb.GetString()
                    : null;

            // Success depends only on an id being present, so a successful response without an id
            // counts as a failure with no ErrorMessage.
            return new MetaConnectionResult
            {
                Success = !string.IsNullOrEmpty(externalId),
                ExternalId = externalId,
                Username = username
            };
        }
        catch (MetaGraphException ex)
        {
            // Only MetaGraphException is turned into a result; network errors and JSON parse
            // errors still propagate to the caller.
            return new MetaConnectionResult
            {
                Success = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Refreshes an Instagram long-lived access token via the Instagram Graph API endpoint.
    /// </summary>
    public async Task<MetaTokenResult> RefreshLongLivedTokenAsync(string accessToken, string graphApiVersion = null)
    {
        // Unlike TestConnectionAsync, a blank token here throws instead of returning a failure
        // result.
        if (string.IsNullOrWhiteSpace(accessToken))
            throw new MetaGraphException("The access token is empty.");

        var version = GetVersion(graphApiVersion);
        // The token is escaped into the query string with grant_type ig_refresh_token; the request
        // goes with no Authorization header because null is passed as the token below.
        var relativeUrl =
            $"{version}/refresh_access_token?grant_type=ig_refresh_token&access_token={Uri.EscapeDataString(accessToken)}";

        using var document = await GetAsync(INSTAGRAM_HOST, relativeUrl, null);
        var root = document.RootElement;

        // A missing access_token gives a null token, a missing token_type defaults to "bearer",
        // and a missing or non-Int64 expires_in gives 0, so callers cannot tell an unknown expiry
        // from a zero one.
        return new MetaTokenResult
        {
            AccessToken = root.TryGetProperty("access_token", out var tokenEl) ? tokenEl.GetString() : null,
            TokenType = root.TryGetProperty("token_type", out var typeEl) ? typeEl.GetString() : "bearer",
            ExpiresInSeconds = root.TryGetProperty("expires_in", out var expEl) && expEl.TryGetInt64(out var expVal)
                ? expVal
                : 0
        };
    }

    #endregion

    #region Webhook subscription

    /// <summary>
    /// Returns a comma-separated field list per platform; SubscribeAppToFieldsAsync both sends it
    /// and splits it for the result.
    /// </summary>
    private static string GetSubscribedFields(SocialPlatform platform)
    {
        return platform == SocialPlatform.Instagram
            ? InstagramAutomationDefaults.InstagramSubscribedFields
            : InstagramAutomationDefaults.FacebookSubscribedFields;
    }

    /// <summary>
    /// Subscribes the app to webhook fields via
    /// <c>POST /{account-id}/subscribed_apps?subscribed_fields=...</c> using the account access token.
    /// </summary>
    public async Task<MetaSubscriptionResult> SubscribeAppToFieldsAsync(SocialPlatform platform, string accountExternalId,
        string accessToken, string graphApiVersion = null)
    {
        // The account id is checked before the token; either blank value returns a failure result
        // without any HTTP call.
        if (string.IsNullOrWhiteSpace(accountExternalId))
        {
            return new MetaSubscriptionResult
            {
                Success = false,
                ErrorMessage = "The account id is empty."
            };
        }

        if (string.IsNullOrWhiteSpace(accessToken))
        {
            return new MetaSubscriptionResult
            {
                Success = false,
                ErrorMessage = "The access token is empty."
            };
        }

        var host = GetHost(platform);
        var version = GetVersion(graphApiVersion);
        var fields = GetSubscribedFields(platform);

        // Both the field list and the token go in the form body, since PostFormAsync sets no
        // Authorization header.
        var form = new Dictionary<string, string>
        {
            ["subscribed_fields"] = fields,
            ["access_token"] = accessToken,
        };

        try
        {
            using var document = await PostFormAsync(host, $"{version}/{accountExternalId}/subscribed_apps", form);
            // Only a success property holding JSON false counts as failure; {"success":true}, an
            // empty body parsed as {} and a body without the property all count as success.
            var success = !document.RootElement.TryGetProperty("success", out var successEl) ||
                          successEl.ValueKind != JsonValueKind.False;

            // SubscribedFields echoes the requested list, not a server confirmation; splitting
            // trims and drops empties, so "comments, messages,,mentions" becomes three entries.
            return new MetaSubscriptionResult
            {
                Success = success,
                SubscribedFields = fields.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()
            };
        }
        catch (MetaGraphException ex)
        {
            // The Graph error code and subcode are copied through so callers can react to specific
            // failures such as permission errors.
            return new MetaSubscriptionResult
            {
                Success = false,
                ErrorMessage = ex.Message,
                ErrorCode = ex.Code,
                ErrorSubcode = ex.Subcode
            };
        }
    }

    /// <summary>
    /// Lists fields currently subscribed via
    /// <c>GET /{account-id}/subscribed_apps</c>.
    /// </summary>
    public async Task<MetaSubscriptionResult> GetSubscribedFieldsAsync(SocialPlatform platform, string accountExternalId,
        string accessToken, string graphApiVersion = null)
    {
        // Same validation as the subscribe call: account id first, then token, each returning a
        // failure result.
        if (string.IsNullOrWhiteSpace(accountExternalId))
        {
            return new MetaSubscriptionResult
            {
                Success = false,
                ErrorMessage = "The account id is empty."
            };
        }

        if (string.IsNullOrWhiteSpace(accessToken))
        {
            return new MetaSubscriptionResult
            {
                Success = false,
                ErrorMessage = "The access token is empty."
            };
        }

        var host = GetHost(platform);
        var version = GetVersion(graphApiVersion);

        try
        {
            var relativeUrl = $"{version}/{accountExternalId}/subscribed_apps";

            using var document = await GetAsync(host, relativeUrl, accessToken);
            var fields = new List<string>();

            // The response lists apps under data, each with its own subscribed_fields; fields from
            // all apps are merged in first-seen order, so ["comments","messages"] and
            // [{"name":"messages"}] give comments, messages.
            if (document.RootElement.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Array)
            {
                foreach (var app in data.EnumerateArray())
                {
                    if (app.TryGetProperty("subscribed_fields", out var subscribed) &&
                        subscribed.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var field in subscribed.EnumerateArray())
                        {
                            // A string element is taken as the field name; for anything else the
                            // name property is read.
                            var name = field.ValueKind == JsonValueKind.String
                                ? field.GetString()
                                : field.TryGetProperty("name", out var nameEl) ? nameEl.GetString() : null;

                            // Blank names are skipped and duplicates dropped with a case-sensitive
                            // linear check.
                            if (!string.IsNullOrWhiteSpace(name) && !fields.Contains(name))
                                fields.Add(name);
                        }
                    }
                }
            }

            // A response without a data array still reports success, with an empty field list.
            return new MetaSubscriptionResult
            {
                Success = true,
                SubscribedFields = fields
            };
        }
        catch (MetaGraphException ex)
        {
            return new MetaSubscriptionResult
            {
                Success = false,
                ErrorMessage = ex.Message,
                ErrorCode = ex.Code,
                ErrorSubcode = ex.Subcode
            };
        }
    }

    #endregion

    #region Messaging

    /// <summary>
    /// Replies to a comment via <c>POST /{comment-id}/replies?message=...</c>.
    /// </summary>
    public async Task<string> ReplyToCommentAsync(SocialPlatform platform, string commentId, string message,
        string accessToken, string graphApiVersion = null)
    {
        // A blank comment id throws; a null message or token is sent as an empty string rather
        // than omitted.
        if (string.IsNullOrWhiteSpace(commentId))
            throw new MetaGraphException("The comment id is empty.");

        var host = GetHost(platform);
        var version = GetVersion(graphApiVersion);

        var form = new Dictionary<string, string>
        {
            ["message"] = message ?? string.Empty,
            ["access_token"] = accessToken ?? string.Empty
        };

        using var document = await PostFormAsync(host, $"{version}/{commentId}/replies", form);
        // Returns the id of the new reply, or null when the response carries none.
        return document.RootElement.TryGetProperty("id", out var idEl) ? idEl.GetString() : null;
    }

    /// <summary>
    /// Sends a standard Direct Message via <c>POST /me/messages</c>.
    /// </summary>
    public async Task<string> SendDirectMessageAsync(SocialPlatform platform, string recipientId, string message,
        string accessToken, string graphApiVersion = null)
    {
        if (string.IsNullOrWhiteSpace(recipientId))
            throw new MetaGraphException("The recipient id is empty.");

        // The recipient is serialized as {"id":"..."} and the message goes through the
        // /me/messages route with messaging_type RESPONSE.
        var recipientJson = JsonSerializer.Serialize(new { id = recipientId });

        return await SendMessageAsync(platform, "me", recipientJson, message, null, true, accessToken, graphApiVersion);
    }

    /// <summary>
    /// Sends a Private Reply to a comment via
    /// <c>POST /{account-id}/messages</c> with the comment as recipient.
    /// </summary>
    public async Task<string> SendPrivateReplyAsync(SocialPlatform platform, string igUserId, string commentId, string message,
        string accessToken, string graphApiVersion = null)
    {
        if (string.IsNullOrWhiteSpace(commentId))
            throw new MetaGraphException("The comment id is empty.");

        // The recipient here is {"comment_id":"..."}, which targets the commenter; messaging_type
        // is left out and the endpoint owner falls back to me when no account id is given.
        var recipientJson = JsonSerializer.Serialize(new { comment_id = commentId });

        return await SendMessageAsync(platform, ResolveSendEndpointOwner(igUserId), recipientJson, message, null, false, accessToken,
            graphApiVersion);
    }

    /// <summary>
    /// Sends a Quick Replies-bearing standard Direct Message via <c>POST /me/messages</c>.
    /// </summary>
    public async Task<string> SendDirectMessageWithQuickRepliesAsync(SocialPlatform platform, string recipientId, string message,
        IList<MetaQuickReply> quickReplies, string accessToken, string graphApiVersion = null)
    {
        if (string.IsNullOrWhiteSpace(recipientId))
            throw new MetaGraphException("The recipient id is empty.");

        // Same recipient shape and route as SendDirectMessageAsync; the only difference is the
        // quick replies passed on.
        var recipientJson = JsonSerializer.Serialize(new { id = recipientId });
        return await SendMessageAsync(platform, "me", recipientJson, message, quickReplies, true, accessToken, graphApiVersion);
    }

    /// <summary>
    /// Sends a Quick Replies-bearing Private Reply via
    /// <c>POST /{account-id}/messages</c> with the comment as recipient and <c>quick_replies</c>.
    /// </summary>
    public async Task<string> SendPrivateReplyWithQuickRepliesAsync(SocialPlatform platform, string igUserId, string commentId, string message,
        IList<MetaQuickReply> quickReplies, string accessToken, string graphApiVersion = null)
    {
        if (string.IsNullOrWhiteSpace(commentId))
            throw new MetaGraphException("The comment id is empty.");

        // Same recipient shape and routing as SendPrivateReplyAsync, with quick replies added to
        // the message.
        var recipientJson = JsonSerializer.Serialize(new { comment_id = commentId });
        return await SendMessageAsync(platform, ResolveSendEndpointOwner(igUserId), recipientJson, message, quickReplies, false,
            accessToken, graphApiVersion);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Sends via the given account id, or via the generic <c>/me/messages</c> route when no account id is available.
    /// </summary>
    private static string ResolveSendEndpointOwner(string igUserId)
    {
        // A null, empty or whitespace account id routes through me; any other value is used as
        // given in the path.
        return string.IsNullOrWhiteSpace(igUserId) ? "me" : igUserId;
    }

    /// <summary>
    /// Shared by all four send methods: builds the message JSON, posts the form to
    /// {version}/{owner}/messages and extracts the sent message's id.
    /// </summary>
    private async Task<string> SendMessageAsync(SocialPlatform platform, string endpointOwner, string recipientJson,
        string message, IList<MetaQuickReply> quickReplies, bool includeMessagingType, string accessToken, string graphApiVersion)
    {
        var host = GetHost(platform);
        var version = GetVersion(graphApiVersion);

        // Quick replies are included only for a non-null, non-empty list; the first 13 are kept
        // and titles are cut to 20 characters, so "Yes please send me the catalog" becomes "Yes
        // please send me t". A null payload falls back to the full, uncut title, then to an empty
        // string.
        var messageJson = quickReplies != null && quickReplies.Count > 0
            ? JsonSerializer.Serialize(new
            {
                text = message ?? string.Empty,
                quick_replies = quickReplies.Take(13).Select(qr => new
                {
                    content_type = "text",
                    title = (qr.Title ?? string.Empty).Length > 20 ? qr.Title[..20] : (qr.Title ?? string.Empty),
                    payload = qr.Payload ?? qr.Title ?? string.Empty
                }).ToArray()
            })
            : JsonSerializer.Serialize(new { text = message ?? string.Empty });

        var form = new Dictionary<string, string>
        {
            ["recipient"] = recipientJson,
            ["message"] = messageJson,
            ["access_token"] = accessToken ?? string.Empty
        };

        // messaging_type is added only for standard direct messages; private replies pass false
        // and omit it.
        if (includeMessagingType)
            form["messaging_type"] = "RESPONSE";

        using var document = await PostFormAsync(host, $"{version}/{endpointOwner}/messages", form);
        var root = document.RootElement;

        // message_id is preferred, then id; a response with neither returns null rather than
        // throwing.
        return root.TryGetProperty("message_id", out var mid)
            ? mid.GetString()
            : root.TryGetProperty("id", out var idEl) ? idEl.GetString() : null;
    }

    #endregion

    #region Conversations

    /// <summary>
    /// Fetches recent Instagram media for the authenticated account.
    /// </summary>
    public async Task<IList<GraphMediaItem>> GetRecentMediaAsync(SocialPlatform platform, string igUserId, string accessToken,
        string graphApiVersion = null, int limit = 25)
    {
        // A blank account id throws before any request, since it forms the media path.
        if (string.IsNullOrWhiteSpace(igUserId))
            throw new MetaGraphException("The account id is empty.");

        var host = GetHost(platform);
        var version = GetVersion(graphApiVersion);

        // The limit is clamped to 1..100: 0 becomes 1, 250 becomes 100 and the default 25 passes
        // through.
        var capped = limit < 1 ? 1 : limit > 100 ? 100 : limit;
        var relativeUrl =
            $"{version}/{igUserId}/media?fields=id,caption,media_type,media_url,thumbnail_url,permalink,timestamp&limit={capped}";

        using var document = await GetAsync(host, relativeUrl, accessToken);
        var items = new List<GraphMediaItem>();

        // A response without a data array yields an empty list, not null.
        if (!document.RootElement.TryGetProperty("data", out var data) || data.ValueKind != JsonValueKind.Array)
            return items;

        foreach (var media in data.EnumerateArray())
        {
            // Each missing property becomes null; timestamps are kept as the raw strings the API
            // returns.
            items.Add(new GraphMediaItem
            {
                Id = media.TryGetProperty("id", out var idEl) ? idEl.GetString() : null,
                Caption = media.TryGetProperty("caption", out var captionEl) ? captionEl.GetString() : null,
                MediaType = media.TryGetProperty("media_type", out var typeEl) ? typeEl.GetString() : null,
                MediaUrl = media.TryGetProperty("media_url", out var mediaUrlEl) ? mediaUrlEl.GetString() : null,
                ThumbnailUrl = media.TryGetProperty("thumbnail_url", out var thumbEl) ? thumbEl.GetString() : null,
                Permalink = media.TryGetProperty("permalink", out var permalinkEl) ? permalinkEl.GetString() : null,
                Timestamp = media.TryGetProperty("timestamp", out var timeEl) ? timeEl.GetString() : null
            });
        }

        return items;
    }

    /// <summary>
    /// Fetches recent messages in a 1:1 DM thread with a specific IGSID via
    /// <c>GET /me/conversations?platform=...&amp;user_id=...</c>.
    /// </summary>
    public async Task<GraphConversationThread> GetConversationWithUserAsync(SocialPlatform platform, string igUserId, string fromUserIgsid,
        string accessToken, string graphApiVersion = null, int messageLimit = 25)
    {
        // A blank user id throws before any request.
        if (string.IsNullOrWhiteSpace(fromUserIgsid))
            throw new MetaGraphException("The user id is empty.");

        var host = GetHost(platform);
        var version = GetVersion(graphApiVersion);

        // The conversations endpoint takes "instagram" for Instagram accounts and "messenger" for
        // every other platform.
        var platformParam = platform == SocialPlatform.Instagram ? "instagram" : "messenger";
        
        // The per-conversation message limit is clamped to 1..100 in the same way as the media
        // limit.
        var capped = messageLimit < 1 ? 1 : messageLimit > 100 ? 100 : messageLimit;
        // Doubled braces in the interpolated string emit literal braces, giving a nested selection
        // such as messages.limit(25){id,from,to,message,created_time}; the user id is escaped for
        // the query string.
        var relativeUrl =
            $"{version}/me/conversations?platform={platformParam}&user_id={Uri.EscapeDataString(fromUserIgsid)}&fields=messages.limit({capped}){{id,from,to,message,created_time}}";

        using var document = await GetAsync(host, relativeUrl, accessToken);
        
        // A response without a data array returns null, as does an empty array after the loop.
        if (!document.RootElement.TryGetProperty("data", out var data) || data.ValueKind != JsonValueKind.Array) 
            return null;

        // The loop returns on the first conversation, so only the first thread in the response is
        // ever parsed.
        foreach (var conv in data.EnumerateArray())
        {
            var thread = new GraphConversationThread
            {
                ConversationId = conv.TryGetProperty("id", out var convId) ? convId.GetString() : null
            };

            // A conversation without a messages.data array is returned with no messages added.
            if (conv.TryGetProperty("messages", out var messages) && messages.TryGetProperty("data", out var msgData) && msgData.ValueKind == JsonValueKind.Array)
            {
                foreach (var msg in msgData.EnumerateArray())
                {
                    // OrderBy below is stable, so messages with equal times keep their API order;
                    // messages whose time could not be parsed get the current time and sort toward
                    // the end.
                    thread.Messages.Add(ParseConversationMessage(msg));
                }

                // Order messages chronologically
                thread.Messages = thread.Messages.OrderBy(m => m.CreatedTimeUtc).ToList();
            }
            
            return thread;
        }

        return null;
    }

    /// <summary>
    /// Maps one message element; a from value that is missing or not an object leaves both sender
    /// fields null.
    /// </summary>
    private static GraphMessage ParseConversationMessage(JsonElement message)
    {
        string fromId = null;
        string fromUsername = null;

        if (message.TryGetProperty("from", out var from) && from.ValueKind == JsonValueKind.Object)
        {
            fromId = from.TryGetProperty("id", out var fromIdEl) ? fromIdEl.GetString() : null;
            fromUsername = from.TryGetProperty("username", out var fromNameEl) ? fromNameEl.GetString() : null;
        }

        return new GraphMessage
        {
            Id = message.TryGetProperty("id", out var idEl) ? idEl.GetString() : null,
            FromId = fromId,
            FromUsername = fromUsername,
            Text = message.TryGetProperty("message", out var textEl) ? textEl.GetString() : null,
            CreatedTimeUtc = ParseGraphTime(message, "created_time")
        };
    }

    /// <summary>
    /// A string with an offset is converted to UTC; one without an offset is read as local time
    /// before conversion. A missing, non-string or unparseable value falls back to the current UTC
    /// time.
    /// </summary>
    private static DateTime ParseGraphTime(JsonElement element, string property)
    {
        if (element.TryGetProperty(property, out var timeEl) &&
            timeEl.ValueKind == JsonValueKind.String &&
            DateTimeOffset.TryParse(timeEl.GetString(), out var parsed))
        {
            return parsed.UtcDateTime;
        }

        return DateTime.UtcNow;
    }

    #endregion
}

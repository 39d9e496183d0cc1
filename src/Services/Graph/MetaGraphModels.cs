using System.Net.Http.Headers;
using System.Text.Json;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Graph;

/// <summary>
/// One conversation thread as read back from the Instagram Graph, together with
/// the id Meta uses to identify it.
/// </summary>
public class GraphConversationThread
{
    /// <summary>Meta conversation id</summary>
    public string ConversationId { get; set; }

    /// <summary>Messages of the thread</summary>
    public IList<GraphMessage> Messages { get; set; } = new List<GraphMessage>();
}

/// <summary>
/// One message read back from the Messenger Platform API
/// </summary>
public class GraphMessage
{
    /// <summary>Meta message id</summary>
    public string Id { get; set; }

    /// <summary>Meta id of the sender</summary>
    public string FromId { get; set; }

    /// <summary>Sender username when Meta provides it</summary>
    public string FromUsername { get; set; }

    /// <summary>Message text</summary>
    public string Text { get; set; }

    /// <summary>When the message was created on Meta's side</summary>
    public DateTime CreatedTimeUtc { get; set; }
}

/// <summary>
/// An error returned by the Instagram Graph API, carrying the fields Meta reports
/// </summary>
public class MetaGraphException : Exception
{
    /// <summary>
    /// Code and subcode default to 0 when Meta reports none, so 0 means "no code given", not a real
    /// Graph code.
    /// </summary>
    public MetaGraphException(string message, int code = 0, int subcode = 0,
        string fbtraceId = null, string type = null, Exception innerException = null)
        : base(message, innerException)
    {
        Code = code;
        Subcode = subcode;
        // The fbtrace id is kept so a failed call can be matched with Meta's own records when it
        // is reported.
        FbtraceId = fbtraceId;
        Type = type;
    }

    /// <summary>Graph API error code</summary>
    public int Code { get; }

    /// <summary>Graph API error subcode</summary>
    public int Subcode { get; }

    /// <summary>Meta-provided trace id</summary>
    public string FbtraceId { get; }

    /// <summary>Graph API error type</summary>
    public string Type { get; }
}

/// <summary>
/// Result of validating a connection against the platform API
/// </summary>
public class MetaConnectionResult
{
    /// <summary>Whether the validation succeeded</summary>
    public bool Success { get; set; }

    /// <summary>Platform account (or page) identifier resolved through the Graph API</summary>
    public string ExternalId { get; set; }

    /// <summary>Username resolved from the platform when available</summary>
    public string Username { get; set; }

    /// <summary>Error message when validation failed</summary>
    public string ErrorMessage { get; set; }
}

/// <summary>
/// Result of a page subscription request
/// </summary>
public class MetaSubscriptionResult
{
    /// <summary>Whether Meta accepted the subscription</summary>
    public bool Success { get; set; }

    /// <summary>Fields subscribed</summary>
    public IList<string> SubscribedFields { get; set; } = new List<string>();

    /// <summary>Error message reported by the Graph API</summary>
    public string ErrorMessage { get; set; }

    /// <summary>Graph API error code</summary>
    public int ErrorCode { get; set; }

    /// <summary>Graph API error subcode</summary>
    public int ErrorSubcode { get; set; }
}

/// <summary>
/// A quick reply offered inside a message
/// </summary>
public class MetaQuickReply
{
    /// <summary>Label shown on the button</summary>
    public string Title { get; set; }

    /// <summary>Payload echoed back when the button is tapped</summary>
    public string Payload { get; set; }
}

/// <summary>
/// A media item published on an Instagram account
/// </summary>
public class GraphMediaItem
{
    /// <summary>Meta media id</summary>
    public string Id { get; set; }

    /// <summary>Caption of the post</summary>
    public string Caption { get; set; }

    /// <summary>Media type reported by the Graph API (e.g. IMAGE, VIDEO, CAROUSEL_ALBUM)</summary>
    public string MediaType { get; set; }

    /// <summary>Media URL</summary>
    public string MediaUrl { get; set; }

    /// <summary>Thumbnail URL for videos</summary>
    public string ThumbnailUrl { get; set; }

    /// <summary>Public permalink of the post</summary>
    public string Permalink { get; set; }

    /// <summary>Publish timestamp as returned by the Graph API</summary>
    public string Timestamp { get; set; }
}

/// <summary>
/// Result of exchanging an authorization code for an access token
/// </summary>
public class MetaTokenResult
{
    /// <summary>Access token</summary>
    public string AccessToken { get; set; }

    /// <summary>Token type returned by Meta</summary>
    public string TokenType { get; set; }

    /// <summary>Seconds left before the token expires</summary>
    public long ExpiresInSeconds { get; set; }
}

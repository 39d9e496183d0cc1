// Stand-in for the Meta Graph API: its state in memory (accounts, tokens, media, conversations) and what the plugin sent.
namespace MetaGraph;

public class GraphAccount
{
    public string Id { get; set; }
    public string Username { get; set; }
    /// <summary>"instagram" (graph.instagram.com) or "facebook" (graph.facebook.com).</summary>
    public string Platform { get; set; } = "instagram";
    /// <summary>Null until the app is subscribed (POST subscribed_apps).</summary>
    public List<string> SubscribedFields { get; set; }
    public List<GraphMedia> Media { get; set; } = [];
    public List<GraphConversation> Conversations { get; set; } = [];
}

public record GraphToken(string AccessToken, string AccountId, DateTime? ExpiresAtUtc);

public record GraphMedia(string Id, string Caption, string MediaType, string MediaUrl, string ThumbnailUrl, string Permalink, string Timestamp);

public record GraphUser(string Id, string Username);

public record GraphUserList(List<GraphUser> Data);

public record GraphMessage(string Id, GraphUser From, GraphUserList To, string Message, string CreatedTime);

public class GraphConversation
{
    public string Id { get; set; }
    public GraphUser User { get; set; }
    /// <summary>Oldest first; the API answers newest first.</summary>
    public List<GraphMessage> Messages { get; set; } = [];
}

public record QuickReply(string ContentType, string Title, string Payload);

public record SentReply(string Id, string AccountId, string CommentId, string Message, string Host);

public record SentMessage(string MessageId, string AccountId, string Endpoint, string RecipientId, string CommentId, string Text,
    List<QuickReply> QuickReplies, string MessagingType, string Host);

public record SentSubscription(string AccountId, List<string> SubscribedFields, string Host);

public record SentRefresh(string AccountId, string AccessToken, string NewAccessToken, long ExpiresIn, string Host);

public class GraphSent
{
    public List<SentReply> Replies { get; } = [];
    public List<SentMessage> Messages { get; } = [];
    public List<SentSubscription> Subscriptions { get; } = [];
    public List<SentRefresh> Refreshes { get; } = [];
}

/// <summary>
/// Everything the stand-in knows; every access holds the lock on this object.
/// </summary>
public class GraphState
{
    private long _lastId = 17_900_000_000_000_000;

    public Dictionary<string, GraphAccount> Accounts { get; } = [];
    public Dictionary<string, GraphToken> Tokens { get; } = [];
    public GraphSent Sent { get; } = new();

    public string NewId() => Interlocked.Increment(ref _lastId).ToString();

    public static string FormatTime(DateTime utc) => utc.ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'");

    public GraphConversation Conversation(GraphAccount account, GraphUser user)
    {
        var conversation = account.Conversations.FirstOrDefault(found => found.User.Id == user.Id);
        if (conversation == null)
            account.Conversations.Add(conversation = new GraphConversation { Id = "t_" + NewId(), User = user });
        else if (user.Username != null)
            conversation.User = user;
        return conversation;
    }
}

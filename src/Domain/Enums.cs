/*
 * Enumerations shared across the domain: log severity, platform, keyword match mode, reply and
 * event states, digest schedule, response mode, template category and conversation status.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

public enum SocialEventLogLevel
{
    Debug = 1,
    Info = 2,
    Warning = 3,
    Error = 4
}

/// <summary>
/// Platform the account talks to.
/// </summary>
public enum SocialPlatform
{
    Instagram = 1,
    Facebook = 2
}

public enum MatchMode
{
    Word = 1,
    Contains = 2,
    Exact = 3
}

public enum PendingReplyStatus
{
    Pending = 1,
    Approved = 2,
    Rejected = 3,
    Sent = 4,
    Retrying = 5,
    Failed = 6,
    SimulatedTrial = 7,
    Superseded = 8
}

public enum InstagramEventStatus
{
    Received = 1,
    Processed = 2,
    Ignored = 3,
    Failed = 4
}

/// <summary>
/// Starts at zero, so an unset value reads as Interval. The other enums here start at one, apart
/// from TemplateBusinessCategory, which leaves zero unnamed in them.
/// </summary>
public enum DigestScheduleMode
{
    Interval = 0,
    Daily = 1,
    EveryNDays = 2,
    Weekly = 3
}

/// <summary>
/// How a comment keyword answers.
/// </summary>
public enum ResponseMode
{
    PublicOnly = 1,

    PublicAndDm = 2,

    GuidedFlow = 3
}

public enum TemplateBusinessCategory
{
    None = 0,

    Leads = 1,

    Sales = 2,

    Promos = 3,

    Faq = 4,

    Events = 5
}

public enum ConversationStatus
{
    Active = 1,

    Completed = 2,

    Expired = 3,

    OptedOut = 4
}

using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Dashboard;

/// <summary>
/// Health card data for the Instagram Automation dashboard.
/// </summary>
public record DashboardModel : BaseNopModel
{
    /// <summary>Events received in the last 24 hours.</summary>
    public int EventsLast24h { get; set; }

    /// <summary>DMs sent in the last 24 hours.</summary>
    public int DmsSentLast24h { get; set; }

    /// <summary>Error-severity events in the last 24 hours.</summary>
    public int ErrorsLast24h { get; set; }

    /// <summary>Rows awaiting operator approval.</summary>
    public int PendingApprovalCount { get; set; }

    /// <summary>Rows that failed a max-attempt reply delivery.</summary>
    public int FailedReplyCount { get; set; }

    /// <summary>Conversations in Active state.</summary>
    public int ActiveConversationCount { get; set; }

    /// <summary>Open public conversation windows.</summary>
    public int ActiveWindowCount { get; set; }

    /// <summary>Blocked opt-out records.</summary>
    public int OptOutCount { get; set; }

    /// <summary>Pages with Status=Connected.</summary>
    public int ActiveAccountCount { get; set; }

    /// <summary>Whether the engine master switch is on.</summary>
    public bool TaskMasterEnabled { get; set; }

    /// <summary>Whether the ProcessEvents step is enabled.</summary>
    public bool StepProcessEventsEnabled { get; set; }

    /// <summary>Whether the SendPending step is enabled.</summary>
    public bool StepSendPendingEnabled { get; set; }

    /// <summary>Whether the RefreshToken step is enabled.</summary>
    public bool StepRefreshTokenEnabled { get; set; }

    /// <summary>Whether the ExpireConversations step is enabled.</summary>
    public bool StepExpireConversationsEnabled { get; set; }

    /// <summary>Whether the NotifyDigest step is enabled.</summary>
    public bool StepNotifyDigestEnabled { get; set; }

    /// <summary>Whether the NotifyTelegram step is enabled.</summary>
    public bool StepNotifyTelegramEnabled { get; set; }

    /// <summary>Whether the daily email digest is on.</summary>
    public bool NotifyByEmail { get; set; }

    /// <summary>Whether the Telegram automation is on.</summary>
    public bool NotifyByTelegram { get; set; }

    /// <summary>Whether the setup checklist has any incomplete step.</summary>
    public bool SetupIncomplete { get; set; }

    /// <summary>Count of setup checklist steps that are complete.</summary>
    public int SetupCompletedStepCount { get; set; }

    /// <summary>Count of setup checklist steps that are required.</summary>
    public int SetupRequiredStepCount { get; set; }

    /// <summary>Whether the engine task row exists yet.</summary>
    public bool TaskExists { get; set; }

    /// <summary>Whether the engine task is enabled.</summary>
    public bool TaskEnabled { get; set; }

    /// <summary>Human-readable last-start time of the engine task, or empty.</summary>
    public string TaskLastStart { get; set; }

    /// <summary>Human-readable last-success time of the engine task, or empty.</summary>
    public string TaskLastSuccess { get; set; }
}

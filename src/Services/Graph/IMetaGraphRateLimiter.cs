/*
 * Declares send throttling for each social account. It checks and records an hourly cap per
 * account, and a cooldown in seconds per recipient.
 */
using System.Threading.Tasks;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Graph;

public interface IMetaGraphRateLimiter
{
    Task<bool> CanSendAsync(int socialAccountId, int maxPerHour);

    Task RecordSendAsync(int socialAccountId);

    Task<bool> CanSendToRecipientAsync(int socialAccountId, string recipient, int cooldownSeconds);

    /// <summary>
    /// Recording also takes the cooldown length, not just the check.
    /// </summary>
    Task RecordSendToRecipientAsync(int socialAccountId, string recipient, int cooldownSeconds);
}

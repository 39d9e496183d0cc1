/*
 * Holds one received webhook event for a store: its raw JSON, type, platform, optional account, a
 * status number, a trace id and the time it was received and processed. The schema puts a unique
 * index on EventId.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

/// <summary>
/// Raw webhook event for audit.
/// </summary>
public class InstagramEvent : BaseEntity
{
    public string EventId { get; set; }

    public string Type { get; set; }

    /// <summary>Social platform — see Domain.SocialPlatform.</summary>
    public int PlatformId { get; set; }

    /// <summary>
    /// Typed view over PlatformId. The cast does not check that the stored number is a defined
    /// SocialPlatform value.
    /// </summary>
    public SocialPlatform Platform
    {
        get => (SocialPlatform)PlatformId;
        set => PlatformId = (int)value;
    }

    public int? SocialAccountId { get; set; }

    public string RawJson { get; set; }

    public int StatusId { get; set; }

    public string TraceId { get; set; }

    public DateTime ReceivedOnUtc { get; set; }

    public DateTime? ProcessedOnUtc { get; set; }

    public int StoreId { get; set; }
}

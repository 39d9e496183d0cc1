/*
 * Stores one log entry for a store with a trace id, step, status, level, message, JSON context and
 * an optional account. The schema indexes it on store, level and creation time.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

public class SocialEventLog : BaseEntity
{
    public string TraceId { get; set; }

    public string Step { get; set; }

    public int StatusId { get; set; }

    public int LevelId { get; set; }

    /// <summary>
    /// Typed view over LevelId, which is the indexed column.
    /// </summary>
    public SocialEventLogLevel Level
    {
        get => (SocialEventLogLevel)LevelId;
        set => LevelId = (int)value;
    }

    public string Message { get; set; }

    public string ContextJson { get; set; }

    public int? SocialAccountId { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public int StoreId { get; set; }
}

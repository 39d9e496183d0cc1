/*
 * Stores one keyword rule for a store: its keyword and variants, a match mode, an
 * accent-normalisation flag, a platform, an optional account and post, and the public reply, DM
 * text, resource link and DM flow it uses. The schema indexes it on store, platform and active
 * flag.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

public class InstagramKeyword : BaseEntity
{
    public string Keyword { get; set; }

    public string KeywordVariants { get; set; }

    public int MatchModeId { get; set; }

    /// <summary>
    /// Typed view over MatchModeId. Setting it writes the enum's number, and reading it casts that
    /// number back without checking it.
    /// </summary>
    public MatchMode MatchMode
    {
        get => (MatchMode)MatchModeId;
        set => MatchModeId = (int)value;
    }

    public bool NormalizeAccents { get; set; }

    /// <summary>Social platform this rule applies to — see Domain.SocialPlatform.</summary>
    public int PlatformId { get; set; }

    public SocialPlatform Platform
    {
        get => (SocialPlatform)PlatformId;
        set => PlatformId = (int)value;
    }

    /// <summary>
    /// Null leaves the rule without an account, and PostId holds an optional post id.
    /// </summary>
    public int? SocialAccountId { get; set; }

    public string PostId { get; set; }

    public string PublicReplyVariantsJson { get; set; }

    public string DmText { get; set; }

    public string ResourceUrl { get; set; }

    public string DmFlowJson { get; set; }

    public bool AutoApprove { get; set; }

    public bool Active { get; set; }

    public bool IsExample { get; set; }

    public int StoreId { get; set; }

    public int DisplayOrder { get; set; }
}

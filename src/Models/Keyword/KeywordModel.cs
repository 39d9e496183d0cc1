/*
 * Carries one keyword rule between the admin screens and the plugin. It holds the text to match
 * and how matching works, the account and post it targets, how the public reply and direct message
 * are built, and its ordering and status flags. Each labelled property takes its caption from a
 * localization resource key. The two option lists start empty and must be filled before a form can
 * offer any choices.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Keyword;

/// <summary>
/// Represents a keyword model
/// </summary>
public record KeywordModel : BaseNopEntityModel
{
    #region Properties

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.Keyword")]
    public string Keyword { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.KeywordVariants")]
    public string KeywordVariants { get; set; }

    /// <summary>
    /// VariantsCount and IsExample carry no display attribute, so neither has a localized caption
    /// of its own.
    /// </summary>
    public int VariantsCount { get; set; }

    public bool IsExample { get; set; }

    /// <summary>
    /// MatchModeId and MatchModeName use the same resource key, so the numeric value and its
    /// display text show the same caption.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.MatchMode")]
    public int MatchModeId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.MatchMode")]
    public string MatchModeName { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.NormalizeAccents")]
    public bool NormalizeAccents { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.SocialAccount")]
    public int SocialAccountId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.PostId")]
    public string PostId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.ResponseMode")]
    public int ResponseModeId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.PublicReplyVariants")]
    public string PublicReplyVariants { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.DmText")]
    public string DmText { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.ResourceUrl")]
    public string ResourceUrl { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.DmFlowJson")]
    public string DmFlowJson { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.AutoApprove")]
    public bool AutoApprove { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.Active")]
    public bool Active { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    #endregion

    #region Dropdown Lists

    /// <summary>
    /// The dropdown option lists carry no display attribute and are separate from the keyword's
    /// stored values.
    /// </summary>
    public List<SelectListItem> AvailableMatchModes { get; set; }

    public List<SelectListItem> AvailableAccounts { get; set; }

    #endregion

    #region Health Status Properties

    /// <summary>
    /// The health fields have no display attribute either; they are plain strings with no fixed set
    /// of values here.
    /// </summary>
    public string HealthStatus { get; set; }

    public string HealthReason { get; set; }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="KeywordModel"/> class.
    /// </summary>
    public KeywordModel()
    {
        // Both lists are created empty instead of left null, so code can add to or enumerate them
        // before any options are loaded.
        AvailableMatchModes = new List<SelectListItem>();
        AvailableAccounts = new List<SelectListItem>();
    }
}

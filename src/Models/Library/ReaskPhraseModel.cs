/*
 * Holds one reask phrase for the admin library: its text, an optional description, an active flag,
 * a sort position and how many places use it. The Id comes from BaseNopEntityModel.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Library;

/// <summary>
/// Represents a reask phrase model
/// </summary>
public record ReaskPhraseModel : BaseNopEntityModel
{
    #region Properties

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Text")]
    public string Text { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Description")]
    public string Description { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Active")]
    public bool Active { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.DisplayOrder")]
    public int DisplayOrder { get; set; }

    /// <summary>
    /// ReaskPhraseValidator has no rule for InUseCount, so this value is never checked when the
    /// model is validated.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.InUse")]
    public int InUseCount { get; set; }

    #endregion
}

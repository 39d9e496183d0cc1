using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Library;

/// <summary>
/// Represents a reask phrase search model
/// </summary>
public record ReaskPhraseSearchModel : BaseSearchModel
{
    #region Properties

    /// <summary>
    /// Filter text for the phrase list; its display name reuses the phrase Text resource, so the
    /// search box and the column share one label.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Text")]
    public string SearchText { get; set; }

    #endregion
}

/*
 * Carries one automation log entry to the views as a record based on BaseNopEntityModel, with each
 * labelled property named through a localized resource key; LogListModel pages these records.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Log;

/// <summary>
/// Represents the log model
/// </summary>
public record LogModel : BaseNopEntityModel
{
    #region Properties

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.Level")]
    public string LevelName { get; set; }

    /// <summary>
    /// Numeric counterpart of LevelName; unlike the other properties it has no display-name
    /// resource key.
    /// </summary>
    public int LevelId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.Step")]
    public string Step { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.Message")]
    public string Message { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.TraceId")]
    public string TraceId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.ContextJson")]
    public string ContextJson { get; set; }

    /// <summary>
    /// Nullable, so an entry may carry no social account.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.SocialAccountId")]
    public int? SocialAccountId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.StoreId")]
    public int StoreId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.StatusId")]
    public int StatusId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.CreatedOn")]
    public DateTime CreatedOn { get; set; }

    #endregion
}

using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.MetaApp;

/// <summary>
/// Represents the Meta App (webhook) settings page model
/// </summary>
public record MetaAppModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Store scope selected in the admin UI; zero means settings apply to all stores.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the webhook callback URL (read-only)
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.MetaApp.Fields.WebhookUrl")]
    public string WebhookUrl { get; set; }

    /// <summary>
    /// Gets or sets the verify token (masked with a reveal toggle)
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.MetaApp.Fields.VerifyToken")]
    public string VerifyToken { get; set; }

    /// <summary>
    /// Gets or sets whether the administrator has clicked the Reveal link and fetched the verify token at least once
    /// </summary>
    public bool VerifyTokenRevealed { get; set; }

    /// <summary>
    /// The OverrideForStore flag pairs with this field by nopCommerce naming convention for
    /// store-scoped settings.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.MetaApp.Fields.MetaAppId")]
    public string MetaAppId { get; set; }
    /// <summary>
    /// When true under a store scope, MetaAppId is saved for that store instead of inheriting the
    /// shared value.
    /// </summary>
    public bool MetaAppId_OverrideForStore { get; set; }

    /// <summary>
    /// Gets or sets the Meta App secret (write-only; leaving blank keeps the existing value)
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.MetaApp.Fields.MetaAppSecret")]
    [DataType(DataType.Password)]
    public string MetaAppSecret { get; set; }

    /// <summary>
    /// Gets or sets whether a Meta App secret is currently configured
    /// </summary>
    public bool HasMetaAppSecret { get; set; }

    #endregion
}

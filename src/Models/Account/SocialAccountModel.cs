using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Account
{
    /// <summary>
    /// Represents an admin model of a social account.
    /// </summary>
    public record SocialAccountModel : BaseNopEntityModel
    {
        /// <summary>
        /// The platform-side account id.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Account.Fields.ExternalId")]
        public string ExternalId { get; set; }

        /// <summary>
        /// The account username.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Account.Fields.Username")]
        public string Username { get; set; }

        /// <summary>
        /// The account label.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Account.Fields.Label")]
        public string Label { get; set; }

        /// <summary>
        /// Whether the account is active.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Account.Fields.Active")]
        public bool Active { get; set; }

        /// <summary>
        /// Whether the account is the platform default.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Account.Fields.IsDefaultForPlatform")]
        public bool IsDefaultForPlatform { get; set; }

        /// <summary>
        /// Whether a stored token exists for the account.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Account.Fields.HasToken")]
        public bool HasToken { get; set; }

        /// <summary>
        /// The stored token type.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Token.Fields.TokenType")]
        public string TokenType { get; set; }

        /// <summary>
        /// The UTC expiry of the stored token, or null when unknown.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Token.Fields.ExpiresAt")]
        public DateTime? TokenExpiresAtUtc { get; set; }

        /// <summary>
        /// The UTC time the stored token was last refreshed, or null if never.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Token.Fields.RefreshedOn")]
        public DateTime? TokenRefreshedOnUtc { get; set; }

        /// <summary>
        /// Whether the stored token is expired.
        /// </summary>
        public bool TokenExpired { get; set; }

        /// <summary>
        /// The UTC date and time when the account was added.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Account.Fields.CreatedOn")]
        public DateTime CreatedOn { get; set; }
    }
}

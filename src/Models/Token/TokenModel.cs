/*
 * Holds what is shown when managing one account's access token (label, whether one exists, expiry,
 * last refresh and type), plus the field for entering a replacement token.
 */
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Token
{
    /// <summary>
    /// Represents a token management edit model.
    /// </summary>
    public record TokenModel : BaseNopModel
    {
        #region Properties

        /// <summary>
        /// Identifies the account whose token is shown or replaced; TokenValidator requires it to
        /// be above zero.
        /// </summary>
        public int AccountId { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Token.Fields.AccountLabel")]
        public string AccountLabel { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Token.Fields.HasToken")]
        public bool HasToken { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Token.Fields.ExpiresAt")]
        public DateTime? ExpiresAtUtc { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Token.Fields.RefreshedOn")]
        public DateTime? RefreshedOnUtc { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Token.Fields.TokenType")]
        public string TokenType { get; set; }

        /// <summary>
        /// The Password data type asks the editor templates for a masked input, so the new token is
        /// hidden while it is typed.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Token.Fields.NewToken")]
        [DataType(DataType.Password)]
        public string NewToken { get; set; }

        #endregion
    }
}

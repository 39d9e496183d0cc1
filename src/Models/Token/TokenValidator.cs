/*
 * Accepts a token update only when it has a positive account id and a non-empty new token.
 */
using FluentValidation;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Token
{
    public class TokenValidator : BaseNopValidator<TokenModel>
    {
        public TokenValidator(ILocalizationService localizationService)
        {
            // This rule has no custom message, so a zero or negative id reports FluentValidation's
            // default text.
            RuleFor(model => model.AccountId)
                .GreaterThan(0);

            RuleFor(model => model.NewToken)
                .NotEmpty()
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Token.Fields.NewToken.Required"));
        }
    }
}

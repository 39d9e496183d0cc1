/*
 * Checks an opt-out model before it is saved: an account must be chosen and a user name must be
 * given.
 */
using FluentValidation;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.OptOut
{
    public class OptOutValidator : BaseNopValidator<OptOutModel>
    {
        public OptOutValidator(ILocalizationService localizationService)
        {
            RuleFor(model => model.SocialAccountId)
                .GreaterThan(0)
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.OptOut.Fields.Account.Required"));

            // NotEmpty rejects null, empty and whitespace-only names with the localized message;
            // names over 200 characters fail MaximumLength with its default message.
            RuleFor(model => model.FromUser)
                .NotEmpty()
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.OptOut.Fields.FromUser.Required"))
                .MaximumLength(200);
        }
    }
}

/*
 * Holds the FluentValidation rules for a social account model, built once in the constructor: the
 * external id is required and capped at 200 characters, the username at 200 and the label at 400.
 */
using FluentValidation;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Account
{
    /// <summary>
    /// The validator for the social account model.
    /// </summary>
    public class SocialAccountValidator : BaseNopValidator<SocialAccountModel>
    {
        public SocialAccountValidator(ILocalizationService localizationService)
        {
            // The required message is fetched from localization when the validator is built;
            // Username and Label have length limits but no required rule.
            RuleFor(model => model.ExternalId).NotEmpty()
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Account.Fields.ExternalId.Required"));
            RuleFor(model => model.ExternalId).MaximumLength(200);

            RuleFor(model => model.Username).MaximumLength(200);

            RuleFor(model => model.Label).MaximumLength(400);
        }
    }
}

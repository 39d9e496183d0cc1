/*
 * FluentValidation rules for FlowButtonModel, each failing with a message loaded from a locale
 * resource. Only Label is required. Payload and Description may be empty but have length limits,
 * and synonyms are checked after parsing.
 */
using System.Linq;
using FluentValidation;
using Nop.Plugin.Misc.InstagramAutomation.Services.Library;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Library
{
    public class FlowButtonValidator : BaseNopValidator<FlowButtonModel>
    {
        public FlowButtonValidator(ILocalizationService localizationService)
        {
            RuleFor(model => model.Label)
                .NotEmpty()
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.Fields.Label.Required"));

            // This is a separate rule from NotEmpty, so an over-long label reports only the length
            // message; MaximumLength lets null pass.
            RuleFor(model => model.Label)
                .MaximumLength(200)
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.Validation.Label.Length"));

            RuleFor(model => model.Payload)
                .MaximumLength(200)
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.Validation.Payload.Length"));

            RuleFor(model => model.Description)
                .MaximumLength(400)
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.Validation.Description.Length"));

            // Zero is the lowest allowed order, so -1 fails.
            RuleFor(model => model.DisplayOrder)
                .GreaterThanOrEqualTo(0)
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.Validation.DisplayOrder.Invalid"));

            // Counts parsed entries, not raw characters: up to 30 entries pass, and a 31st entry
            // fails.
            RuleFor(model => model.Synonyms)
                .Must(synonyms => FlowButtonSynonyms.Parse(synonyms).Count <= 30)
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.Validation.Synonyms.TooMany"));

            // Each parsed entry must be 1 to 200 characters long; the raw string is parsed again
            // here, separately from the count rule.
            RuleFor(model => model.Synonyms)
                .Must(synonyms => FlowButtonSynonyms.Parse(synonyms)
                    .All(value => value.Length >= 1 && value.Length <= 200))
                .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Button.Validation.Synonyms.Length"));
        }
    }
}

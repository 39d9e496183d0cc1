/*
 * Checks a ReaskPhraseModel before it is accepted and reports each failed rule with a localized
 * message looked up by resource key. Text is required and limited in length, Description is
 * optional but limited, and DisplayOrder cannot be negative.
 */
using FluentValidation;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Library;

/// <summary>
/// Represents a reask phrase validator
/// </summary>
public class ReaskPhraseValidator : BaseNopValidator<ReaskPhraseModel>
{
    public ReaskPhraseValidator(ILocalizationService localizationService)
    {
        // NotEmpty rejects null, empty and whitespace-only Text. The length check is a separate
        // rule so that each failure gets its own message.
        RuleFor(model => model.Text)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Text.Required"));
        RuleFor(model => model.Text)
            .MaximumLength(500)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Phrase.Validation.Text.Length"));
        // A null Description passes, since MaximumLength ignores null. A 401-character description
        // fails.
        RuleFor(model => model.Description)
            .MaximumLength(400)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Phrase.Validation.Description.Length"));
        // A DisplayOrder of 0 passes and -1 fails.
        RuleFor(model => model.DisplayOrder)
            .GreaterThanOrEqualTo(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Library.Phrase.Validation.DisplayOrder.Invalid"));
    }
}

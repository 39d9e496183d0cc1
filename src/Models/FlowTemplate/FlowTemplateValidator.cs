using System.Text.Json;
using FluentValidation;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.FlowTemplate;

/// <summary>
/// FluentValidation for the flow-template CRUD screen. Checks the
/// name, response mode and business category, and parses and
/// validates the JSON flow definition.
/// </summary>
public class FlowTemplateValidator : BaseNopValidator<FlowTemplateModel>
{
    /// <summary>
    /// Settings are read once when the validator is built, so later changes to the conversation
    /// window take effect only when a new validator instance is created.
    /// </summary>
    public FlowTemplateValidator(
        ILocalizationService localizationService,
        IFlowDefinitionParser flowParser,
        InstagramAutomationSettings settings)
    {
        RuleFor(model => model.Name)
            .NotEmpty().WithMessageAwait(localizationService.GetResourceAsync(
                "Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.Name.Required"));
        RuleFor(model => model.Name).MaximumLength(400);

        // Only the two response modes are accepted. Any other enum member or unknown number fails
        // with the mode hint.
        RuleFor(model => model.ResponseModeId)
            .Must(modeId => modeId == (int) ResponseMode.PublicAndDm
                            || modeId == (int) ResponseMode.GuidedFlow)
            .WithMessageAwait(localizationService.GetResourceAsync(
                "Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.ResponseMode.Hint"));

        // The category must be a declared enum value. Zero fails unless the enum declares a member
        // with that value.
        RuleFor(model => model.BusinessCategoryId)
            .Must(categoryId => Enum.IsDefined(typeof(TemplateBusinessCategory), categoryId))
            .WithMessageAwait(localizationService.GetResourceAsync(
                "Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.BusinessCategory.Hint"));

        // A window of zero or less falls back to 24 hours, so the re-ask limit is always positive.
        // For example, 48 hours gives 2880 minutes and 0 gives 1440.
        var maxReaskMinutes = (settings.ConversationWindowHours > 0
            ? settings.ConversationWindowHours
            : 24) * 60;

        // The localized message is read up-front and captured by
        // closure, so the custom rule can add it synchronously.
        var flowInvalidMessage = localizationService.GetResourceAsync(
            "Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.FlowJson.Invalid").Result;

        RuleFor(model => model.FlowJson)
            .Custom((json, ctx) =>
            {
                // An unparseable definition adds a single failure and skips semantic validation,
                // because Validate needs a parsed definition.
                var definition = flowParser.Parse(json);
                if (definition is null)
                {
                    ctx.AddFailure(flowInvalidMessage);
                    return;
                }

                // The re-ask delay limit is passed in minutes, derived from the conversation
                // window.
                var result = flowParser.Validate(definition, maxReaskMinutes);
                if (result.HasErrors)
                {
                    // The validation result is turned into a localized
                    // summary before it is shown in the admin field hint.
                    ctx.AddFailure(FlowValidationLocalizer.Summarize(localizationService, result));
                }
            });
    }
}

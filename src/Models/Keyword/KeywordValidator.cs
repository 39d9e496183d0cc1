/*
 * Validates a keyword form. It requires and length-limits the text fields, caps trigger variants,
 * and needs DM text only in PublicAndDm mode. In GuidedFlow mode the flow JSON must parse and pass
 * the flow parser's checks. Localized messages are awaited per rule or resolved up front, and the
 * re-ask limit for flow validation comes from the conversation window setting.
 */
using FluentValidation;
using Nop.Data;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Services.Localization;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Keyword;

public class KeywordValidator : BaseNopValidator<KeywordModel>
{
    public KeywordValidator(
        ILocalizationService localizationService,
        IFlowDefinitionParser flowParser,
        InstagramAutomationSettings settings)
    {
        RuleFor(model => model.Keyword).NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Fields.Keyword.Required"));

        RuleFor(model => model.Keyword).MaximumLength(400);

        // These two messages are resolved once, by blocking on the task, when the validator is
        // built; the Custom rule below uses them as plain strings.
        var variantTooLongMessage = localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Validation.VariantTooLong").Result;
        var tooManyVariantsMessage = localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Validation.TooManyVariants").Result;

        RuleFor(model => model.KeywordVariants)
            .Custom((variants, context) =>
            {
                if (string.IsNullOrWhiteSpace(variants))
                    return;

                // Example: "a\r\n\r\n b " splits into "a\r", "\r" and " b ". Trimming gives "a",
                // "" and "b", and filtering leaves two variants.
                var lines = variants
                    .Split('\n', StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Trim('\r', ' '))
                    .Where(line => line.Length > 0)
                    .ToList();

                if (lines.Count > InstagramAutomationDefaults.MaxTriggerVariants)
                    context.AddFailure(string.Format(tooManyVariantsMessage, InstagramAutomationDefaults.MaxTriggerVariants));

                // Both failures can be reported together; the 400 limit per line matches the
                // Keyword field's own maximum.
                if (lines.Any(line => line.Length > 400))
                    context.AddFailure(variantTooLongMessage);
            });

        RuleFor(model => model.MatchModeId).GreaterThan(0)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Fields.MatchMode.Required"));

        RuleFor(model => model.PostId).MaximumLength(200);
        RuleFor(model => model.ResourceUrl).MaximumLength(1000);

        RuleFor(model => model.PublicReplyVariants)
            .NotEmpty()
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Validation.PublicReplyRequired"));

        // A direct message text is only required when the response mode is PublicAndDm.
        RuleFor(model => model.DmText)
            .NotEmpty()
            .When(model => model.ResponseModeId == (int)ResponseMode.PublicAndDm)
            .WithMessageAwait(localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Validation.DmTextRequired"));

        // Hours become minutes, falling back to 24 hours when the setting is zero or negative: 0
        // gives 1440, 48 gives 2880.
        var maxReaskMinutes = (settings.ConversationWindowHours > 0 ? settings.ConversationWindowHours : 24) * 60;
        var flowRequiredMessage = localizationService.GetResourceAsync("Plugins.Misc.InstagramAutomation.Keyword.Validation.FlowRequired").Result;

        // Flow JSON is checked only in GuidedFlow mode; other modes may leave it empty.
        When(model => model.ResponseModeId == (int)ResponseMode.GuidedFlow, () =>
        {
            RuleFor(model => model.DmFlowJson)
                .Custom((json, context) =>
                {
                    var definition = flowParser.Parse(json);
                    // A null parse result is reported as a missing flow, and validation stops
                    // there.
                    if (definition == null)
                    {
                        context.AddFailure(flowRequiredMessage);
                        return;
                    }

                    var validation = flowParser.Validate(definition, maxReaskMinutes);
                    if (validation.HasErrors)
                        context.AddFailure(FlowValidationLocalizer.Summarize(localizationService, validation));
                });
        });
    }
}

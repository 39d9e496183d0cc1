using System.Linq;
using Nop.Services.Localization;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

/// <summary>
/// Resolves flow-validation error codes to admin-facing strings via the plugin's
/// <c>Plugins.Misc.InstagramAutomation.Flow.Validation.*</c> locale keys. Missing keys fall back
/// to the stub summary; codes (<see cref="FlowValidationCode"/>) remain the only stored contract.
/// </summary>
public static class FlowValidationLocalizer
{
    /// <summary>
    /// Locale resource key prefix for the plugin's flow validation messages.
    /// </summary>
    private const string Prefix = "Plugins.Misc.InstagramAutomation.Flow.Validation.";

    /// <summary>
    /// Builds the locale resource key for a validation code — <c>Prefix</c> plus the enum's
    /// declared name.
    /// </summary>
    public static string ResourceKey(FlowValidationCode code) => $"{Prefix}{code}";

    /// <summary>
    /// Locale resource key of the non-ready summary/stub (localization unavailable).
    /// </summary>
    public static string SummaryKey => Prefix + "Summary";

    /// <summary>
    /// Human summary for a readiness/validation result: first blocking error code's message when
    /// resolvable, else the non-ready summary/stub.
    /// </summary>
    public static string Summarize(ILocalizationService localizationService, FlowValidationResult result)
    {
        // Warnings are ignored. Only the first real error, in the order validation added it,
        // chooses the message.
        var firstError = result.Errors.FirstOrDefault(error => error.IsError);
        if (firstError == null)
            return localizationService.GetResourceAsync(SummaryKey).Result;

        var key = ResourceKey(firstError.Code);
        var message = localizationService.GetResourceAsync(key).Result;
        // An empty result, or the key itself, means no translation was found for that code, so the
        // generic summary is used instead.
        if (!string.IsNullOrEmpty(message) && message != key)
            return message;

        return localizationService.GetResourceAsync(SummaryKey).Result;
    }
}

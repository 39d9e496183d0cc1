/*
 * Fixed upper bounds for flow definitions: step count, transitions per step with a lower cap for
 * button transitions, and text and URL lengths.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

public static class FlowDefinitionLimits
{
    public const int MaxSteps = 50;
    public const int MaxTransitionsPerStep = 20;
    public const int MaxButtonTransitionsPerStep = 13;
    public const int MaxExpectedLength = 200;
    public const int MaxResourceUrlLength = 1000;
    public const int MaxClosingLength = 1000;
    public const int MaxAttemptTextLength = 500;
}

/*
 * Declares the flow contract. It covers converting a flow definition to and from JSON, validating
 * it, finding the start step or a step by key, and resolving an incoming payload or text against
 * the current step.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

public interface IFlowDefinitionParser
{
    FlowDefinition Parse(string json);

    string Serialize(FlowDefinition flow);

    bool HasFlow(string json);

    FlowValidationResult Validate(FlowDefinition flow);

    /// <summary>
    /// This overload also takes a minute limit, which the single-argument Validate does not
    /// receive.
    /// </summary>
    FlowValidationResult Validate(FlowDefinition flow, int maxReaskMinutes);

    FlowStep GetStartStep(FlowDefinition flow);

    FlowStep GetStep(FlowDefinition flow, string stepKey);

    FlowResolution Resolve(FlowDefinition flow, string currentStepKey, string incomingPayloadOrText);

    bool IsRepeatOfArrivalAnswer(FlowDefinition flow, string currentStepKey, string incomingPayloadOrText);

    bool IsPartialEchoOfArrivalAnswer(string arrivalAnswer, string incoming);

    /// <summary>
    /// When the caller omits maxPhrases, the hint is built with a limit of 2.
    /// </summary>
    string GetExpectedHint(FlowDefinition flow, string currentStepKey, int maxPhrases = 2);
}

/*
 * Lists each problem a flow check can report: step keys and content, transitions and their modes,
 * size limits, reachability from the start step, and re-ask settings.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

public enum FlowValidationCode
{
    /// <summary>
    /// The members have implicit values that start at zero and follow declaration order. Inserting
    /// a member mid-list would renumber every later one and change the meaning of any stored
    /// numeric code.
    /// </summary>
    NoSteps,
    MissingStepKey,
    DuplicateStepKey,
    StepWithoutContent,
    InvalidResourceUrl,
    NonTerminalWithoutTransition,
    TransitionUnknownNextStep,
    TransitionInvalidMode,
    TextTransitionWithoutExpected,
    ButtonTransitionWithoutLabel,
    TooManyButtonTransitions,
    TooManyTransitions,
    TooManySteps,
    StartStepMissing,
    UnreachableTerminal,
    OrphanStep,
    NoReachableTerminal,
    ReaskInvalidAfterMinutes,
    ReaskInvalidRetries,
    ReaskAttemptsCountMismatch,
    ReaskAttemptWithoutText,
    ReaskClosingTooLong,
    ExpectedTooLong,
    ReaskAfterMinutesExceedsWindow,
    TransitionWithoutTarget,
}

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

/// <summary>
/// Result of resolving an incoming message/tap against a step's outgoing transitions.
/// </summary>
public class FlowResolution
{
    /// <summary>
    /// Gets or sets how the answer was classified.
    /// </summary>
    public FlowOutcome Outcome { get; set; }

    /// <summary>
    /// Gets or sets the target step when the transition advances (Advance or CatchAll); null otherwise.
    /// </summary>
    public FlowStep NextStep { get; set; }
}

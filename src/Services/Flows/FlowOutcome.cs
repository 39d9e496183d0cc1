/*
 * Three flow outcomes; Advance is zero and so the default value.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

public enum FlowOutcome
{
    Advance = 0,
    CatchAll = 1,
    Unmatched = 2
}

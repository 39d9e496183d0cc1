/*
 * Onboarding step states spaced by ten; Blocked is zero and so the default.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Models.Onboarding;

public enum OnboardingStepStatus
{
    Blocked = 0,
    Pending = 10,
    Completed = 20
}

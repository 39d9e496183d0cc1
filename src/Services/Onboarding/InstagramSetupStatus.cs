/*
 * Holds the onboarding checklist state: one completed, blocked and optional flag set per step,
 * plus the automation switch. Only four steps count toward completion, and the flow step is left
 * out of that count.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Services.Onboarding;
public class InstagramSetupStepState { public bool Completed { get; set; } public bool Blocked { get; set; } public bool Optional { get; set; } }
public class InstagramSetupStatus {
	public InstagramSetupStepState MetaApp { get; set; } = new();
	public InstagramSetupStepState Account { get; set; } = new();
	public InstagramSetupStepState Token { get; set; } = new();
	public InstagramSetupStepState Keyword { get; set; } = new();
	public InstagramSetupStepState Flow { get; set; } = new();
	public bool AutomationEnabled { get; set; }
	public int RequiredStepCount => 4;
	/// <summary>
	/// For example, with two of the four steps done the count is 2, so IsComplete stays false until
	/// all four are done.
	/// </summary>
	public int CompletedRequiredStepCount { get { int count = 0; if (MetaApp.Completed) { count++; } if (Account.Completed) { count++; } if (Token.Completed) { count++; } if (Keyword.Completed) { count++; } return count; } }
	public bool IsComplete => CompletedRequiredStepCount >= RequiredStepCount;
}

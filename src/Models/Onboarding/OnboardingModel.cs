using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Onboarding;

/// <summary>
/// Represents the per-store onboarding page model
/// </summary>
public record OnboardingModel : BaseNopModel
{
    #region Ctor

    /// <summary>
    /// Initializes Steps to an empty list so views can enumerate it even when no steps are added.
    /// </summary>
    public OnboardingModel()
    {
        // Rendering code can iterate Steps without a null check.
        Steps = new List<OnboardingStepModel>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Step rows in display order; optional steps are shown here but are not meant to count toward
    /// the required totals.
    /// </summary>
    public IList<OnboardingStepModel> Steps { get; set; }

    /// <summary>
    /// Gets or sets the number of required steps completed (drives the progress bar)
    /// </summary>
    public int CompletedRequiredStepCount { get; set; }

    /// <summary>
    /// Gets or sets the total number of required steps (drives the progress bar)
    /// </summary>
    public int RequiredStepCount { get; set; }

    /// <summary>
    /// Gets or sets whether all required steps are complete (shows the celebration banner)
    /// </summary>
    public bool IsComplete { get; set; }

    /// <summary>
    /// Gets or sets whether automation is enabled (drives the preview-mode banner)
    /// </summary>
    public bool AutomationEnabled { get; set; }

    /// <summary>
    /// Gets the progress bar percentage, rounded to a whole number
    /// </summary>
    public int ProgressPercent =>
        RequiredStepCount == 0
            ? 0
            : (int)Math.Round(100m * CompletedRequiredStepCount / RequiredStepCount);

    #endregion
}

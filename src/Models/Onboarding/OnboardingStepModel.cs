using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Onboarding;

/// <summary>
/// Represents a single step row on the onboarding page
/// </summary>
public record OnboardingStepModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// One-based display number shown on the step row.
    /// </summary>
    public int Number { get; set; }

    /// <summary>
    /// Title and Description are display text already resolved for the current store.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Plain text shown beneath the title.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Drives the row's state; completed required steps feed CompletedRequiredStepCount on the page
    /// model.
    /// </summary>
    public OnboardingStepStatus Status { get; set; }

    /// <summary>
    /// Gets or sets whether this step is recommended but not required to go live
    /// </summary>
    public bool Optional { get; set; }

    /// <summary>
    /// Gets or sets the controller name to build the step's action link
    /// </summary>
    public string ActionController { get; set; }

    /// <summary>
    /// Gets or sets the action name to build the step's action link
    /// </summary>
    public string ActionAction { get; set; }

    /// <summary>
    /// Gets or sets the action button text
    /// </summary>
    public string ActionText { get; set; }

    /// <summary>
    /// Gets or sets the FontAwesome icon class for this step
    /// </summary>
    public string IconClass { get; set; }

    #endregion
}

using System.Collections.Generic;
using System.Linq;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

/// <summary>
/// A single validation finding (error or warning).
/// </summary>
public class FlowValidationError
{
    /// <summary>
    /// Gets or sets the error code (the only stored contract; messages localize from this).
    /// </summary>
    public FlowValidationCode Code { get; set; }

    /// <summary>
    /// Gets or sets the offending step key, when applicable.
    /// </summary>
    public string StepKey { get; set; }

    /// <summary>
    /// Gets or sets a true error; false means the entry is a warning.
    /// </summary>
    public bool IsError { get; set; } = true;

    /// <summary>
    /// Gets or sets optional extra context (never embedded in a displayed message).
    /// </summary>
    public string Detail { get; set; }
}

/// <summary>
/// Result of validating a flow definition.
/// </summary>
public class FlowValidationResult
{
    /// <summary>
    /// Gets the findings, both errors and warnings.
    /// </summary>
    public List<FlowValidationError> Errors { get; } = new();

    /// <summary>
    /// Gets a value indicating whether any error (not warning) was found.
    /// </summary>
    public bool HasErrors => Errors.Any(error => error.IsError);

    /// <summary>
    /// Gets a value indicating whether any warning was found.
    /// </summary>
    public bool HasWarnings => Errors.Any(error => !error.IsError);

    /// <summary>
    /// Appends an error finding.
    /// </summary>
    public void AddError(FlowValidationCode code, string stepKey = null, string detail = null)
    {
        // Validation reports one entry per finding and does not deduplicate, so the same code can
        // appear many times for one step.
        Errors.Add(new FlowValidationError { Code = code, StepKey = stepKey, IsError = true, Detail = detail });
    }

    /// <summary>
    /// Appends a warning finding.
    /// </summary>
    public void AddWarning(FlowValidationCode code, string stepKey = null, string detail = null)
    {
        Errors.Add(new FlowValidationError { Code = code, StepKey = stepKey, IsError = false, Detail = detail });
    }
}

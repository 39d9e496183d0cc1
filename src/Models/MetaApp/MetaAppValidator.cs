using FluentValidation;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.MetaApp;

/// <summary>
/// Represents a <see cref="MetaAppModel"/> validator
/// </summary>
public class MetaAppValidator : BaseNopValidator<MetaAppModel>
{
    /// <summary>
    /// MetaAppId may be null or empty here; only the length is checked, so a value of 100
    /// characters passes and 101 fails.
    /// </summary>
    public MetaAppValidator()
    {
        // The App ID is not a secret but a reasonable bound prevents an oversized value
        RuleFor(model => model.MetaAppId).MaximumLength(100);
    }
}

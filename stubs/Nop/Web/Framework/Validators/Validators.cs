// Stand-in for nopCommerce's Nop.Web.Framework: the model validator base and its message helper.
using FluentValidation;

namespace Nop.Web.Framework.Validators;

/// <summary>
/// Base class of model validators.
/// </summary>
public abstract class BaseNopValidator<TModel> : AbstractValidator<TModel>
{
}

public static class RuleBuilderOptionsExtension
{
    /// <summary>
    /// Sets the rule's error message to the result of <paramref name="errorMessage"/>.
    /// </summary>
    public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(
        this IRuleBuilderOptions<T, TProperty> rule, Task<string> errorMessage)
    {
        ArgumentNullException.ThrowIfNull(errorMessage);

        return rule.WithMessage(errorMessage.GetAwaiter().GetResult());
    }
}

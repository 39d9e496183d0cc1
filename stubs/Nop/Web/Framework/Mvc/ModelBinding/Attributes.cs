// Stand-in for nopCommerce's Nop.Web.Framework: the model property attributes.
using System.ComponentModel;

namespace Nop.Web.Framework.Mvc.ModelBinding;

/// <summary>
/// Display name of a model property given by a locale resource key. Until localization is
/// available the display name is the key itself.
/// </summary>
public class NopResourceDisplayNameAttribute : DisplayNameAttribute
{
    public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
    {
        ResourceKey = resourceKey;
    }

    public string ResourceKey { get; }
}

/// <summary>
/// Marks a string property whose posted value must not be trimmed.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class NoTrimAttribute : Attribute
{
}

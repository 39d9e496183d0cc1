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

/// <summary>
/// Gives a property marked with <see cref="NopResourceDisplayNameAttribute"/> the locale string of its key as display name.
/// </summary>
public class NopResourceDisplayNameMetadataProvider : Microsoft.AspNetCore.Mvc.ModelBinding.Metadata.IDisplayMetadataProvider
{
    private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;

    public NopResourceDisplayNameMetadataProvider(Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public void CreateDisplayMetadata(Microsoft.AspNetCore.Mvc.ModelBinding.Metadata.DisplayMetadataProviderContext context)
    {
        if (context.Attributes.OfType<NopResourceDisplayNameAttribute>().FirstOrDefault() is not { } attribute)
            return;

        context.DisplayMetadata.DisplayName = () =>
        {
            var services = _httpContextAccessor.HttpContext?.RequestServices;
            var localizationService = services?.GetService(typeof(Nop.Services.Localization.ILocalizationService)) as Nop.Services.Localization.ILocalizationService;
            return localizationService?.GetResourceAsync(attribute.ResourceKey).GetAwaiter().GetResult() ?? attribute.ResourceKey;
        };
    }
}

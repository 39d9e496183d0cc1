namespace Nop.Plugin.Misc.InstagramAutomation.Flows.Templates;

/// <summary>
/// Resource keys of the template gallery's categories.
/// </summary>
public static class TemplateCategoryCatalog
{
    /// <summary>
    /// Name of the platform-help template, seeded by migration 0017.
    /// </summary>
    public const string PlatformLearnTemplateNameResource = "Plugins.Misc.InstagramAutomation.Template.PlatformLearn.Name";
}

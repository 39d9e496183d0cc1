using System.Collections.Generic;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// English and Spanish strings for the Keyword visual
/// designer (status chip and duplicate as a new version).
/// </summary>
public static class InstagramKeywordDesignerStatusLocaleResources
{
    /// <summary>
    /// Resource key mapped to its English and Spanish text.
    /// </summary>
    public static IReadOnlyDictionary<string, (string En, string Es)> Resources { get; } =
        new Dictionary<string, (string En, string Es)>
        {
            // These texts need no format arguments, so they can be shown as they are. The
            // Duplicate.Hint text here says that a copy is taken from the last saved version. It
            // must agree with the Duplicated message in InstagramKeywordTriggerTestLocaleResources,
            // which also says the copy stays inactive.
            ["Plugins.Misc.InstagramAutomation.Keyword.Designer.Active.BadgeOn"] = ("Active", "Activa"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Designer.Active.BadgeOff"] = ("Inactive", "Inactiva"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Designer.Active.Hint"] = ("Only an active keyword replies to comments.", "Solo una palabra clave activa responde a comentarios."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Duplicate.Hint"] = ("Creates an inactive copy of the last saved version of this keyword.", "Crea una copia inactiva de la última versión guardada de esta palabra clave.")
        };
}

/*
 * Holds a fixed map from resource name to an English and a Spanish text for the keyword designer's
 * inspector; a seeding migration writes the text that fits each language into nopCommerce's locale
 * resources. Entries come in families that share a key prefix. The checklist lines have
 * alternative keys per state, such as Empty/Ready or Off/On. The validation messages come with
 * chips that jump to the problem. Each rewrite operation is paired with a Hint key, and the
 * friendly-replies operation has separate hints for ReplyMode and DmMode.
 */
namespace Nop.Plugin.Misc.InstagramAutomation.Localization;

/// <summary>
/// English and Spanish interface texts for the keyword designer's save checklist, validation
/// messages, jump chips and rewrite operations. Migration 0016 reads this table.
/// </summary>
public static class InstagramKeywordInspectorLocaleResources
{
    /// <summary>
    /// Placeholders such as {0} and {1} are composite-format slots and appear with the same numbers
    /// in both languages. A caller formatting either text must pass the same arguments: two for
    /// Line2.Ready and Line4, and one for Line1.Ready and Line3.On. Because entries use indexer
    /// initializers, a repeated key silently keeps its last text instead of throwing. Keys that
    /// differ only in case also collapse into one row, since the seeding migrations match names
    /// case-insensitively.
    /// </summary>
    public static readonly Dictionary<string, (string EnUs, string EsMx)> Resources = new()
    {
        ["Plugins.Misc.InstagramAutomation.Keyword.InspectorChecklist.Title"] = ("Before you save", "Antes de guardar"),
        ["Plugins.Misc.InstagramAutomation.Keyword.InspectorChecklist.Line1.Empty"] = ("Your flow has no steps.", "Tu flujo no tiene pasos."),
        ["Plugins.Misc.InstagramAutomation.Keyword.InspectorChecklist.Line1.Ready"] = ("Start step ready: {0}.", "Paso inicial listo: {0}."),
        ["Plugins.Misc.InstagramAutomation.Keyword.InspectorChecklist.Line2.None"] = ("Add at least one comment reply or connected DM.", "Agrega al menos una respuesta en comentario o un DM conectado."),
        ["Plugins.Misc.InstagramAutomation.Keyword.InspectorChecklist.Line2.Ready"] = ("{0} comment reply(ies) · {1} connected DM step(s).", "{0} respuesta(s) en comentario · {1} paso(s) de DM conectado."),
        ["Plugins.Misc.InstagramAutomation.Keyword.InspectorChecklist.Line3.Off"] = ("Recipes apply when you save.", "Las recetas se aplican al guardar."),
        ["Plugins.Misc.InstagramAutomation.Keyword.InspectorChecklist.Line3.On"] = ("{0} recipe(s) can apply when you save.", "{0} receta(s) pueden aplicarse al guardar."),
        ["Plugins.Misc.InstagramAutomation.Keyword.InspectorChecklist.Line4"] = ("Mode: {0} · Seed: {1}", "Modo: {0} · Semilla: {1}"),
        ["Plugins.Misc.InstagramAutomation.Keyword.InspectorChecklist.StartPlaceholder"] = ("Not set — pick one on the canvas", "Sin definir — elige uno en el lienzo"),
        ["Plugins.Misc.InstagramAutomation.Keyword.Validation.NeedsSteps"] = ("Your flow has no steps yet.", "Tu flujo aún no tiene pasos."),
        ["Plugins.Misc.InstagramAutomation.Keyword.Validation.PickStart"] = ("Pick which step starts the flow. Open the step node and choose Start here.", "Elige qué paso inicia el flujo. Abre el nodo y elige Iniciar aquí."),
        ["Plugins.Misc.InstagramAutomation.Keyword.Validation.PickStartLong"] = ("Pick which step starts the flow (the step's comment reply or the start of its connected DM).", "Elige qué paso inicia el flujo (la respuesta en comentario o el inicio de su DM conectado)."),
        ["Plugins.Misc.InstagramAutomation.Keyword.Validation.FixStepRoutes"] = ("Each quick-reply button and default route must lead to a step or stop.", "Cada botón y ruta predeterminada debe llevar a un paso o a detener."),
        ["Plugins.Misc.InstagramAutomation.Keyword.Validation.NeedDmStep"] = ("Add at least one step with a connected DM message.", "Agrega al menos un paso con un mensaje DM conectado."),
        ["Plugins.Misc.InstagramAutomation.Keyword.Validation.Banner.Start"] = ("Open the governing step (or a step) and choose Start here.", "Abre el paso rector (o un paso) y elige Iniciar aquí."),
        ["Plugins.Misc.InstagramAutomation.Keyword.Validation.FixFirst"] = ("Fix first", "Corregir primero"),
        ["Plugins.Misc.InstagramAutomation.Keyword.Chip.JumpToStart"] = ("Jump to start step", "Ir al paso inicial"),
        ["Plugins.Misc.InstagramAutomation.Keyword.Chip.JumpToRoute"] = ("Jump to route", "Ir a la ruta"),
        ["Plugins.Misc.InstagramAutomation.Keyword.Chip.JumpToAddDm"] = ("Jump to fix DM", "Ir a corregir DM"),
        ["Plugins.Misc.InstagramAutomation.Keyword.Chip.FixUnsaved"] = ("Fix: unsaved changes", "Corregir: cambios sin guardar"),
        ["Plugins.Misc.InstagramAutomation.Keyword.Op.TighterWording"] = ("Tighter wording", "Redactar más breve"),
        ["Plugins.Misc.InstagramAutomation.Keyword.Op.TighterWording.Hint"] = ("Same replies & keywords — compress copy and remind anyone how to comment again.", "Mismas respuestas y palabras clave; acorta el texto y recuérdales cómo comentar de nuevo."),
        ["Plugins.Misc.InstagramAutomation.Keyword.Op.WarmInclusive"] = ("Warm & inclusive", "Cálido e inclusivo"),
        ["Plugins.Misc.InstagramAutomation.Keyword.Op.WarmInclusive.Hint"] = ("Soften the comment reply and refresh the copy without changing triggers.", "Suaviza la respuesta en comentario y actualiza el texto sin cambiar los disparadores."),
        ["Plugins.Misc.InstagramAutomation.Keyword.Op.AddFriendlyReplies"] = ("Add friendly variants", "Agregar variantes amables"),
        ["Plugins.Misc.InstagramAutomation.Keyword.Op.AddFriendlyReplies.Hint.ReplyMode"] = ("Add a few comment-reply variants for the starting phrase — visitors get a natural rotation.", "Agrega algunas variantes de respuesta en comentario para la frase inicial; los visitantes reciben una rotación natural."),
        ["Plugins.Misc.InstagramAutomation.Keyword.Op.AddFriendlyReplies.Hint.DmMode"] = ("Pick or save a comment-reply step first — this op adds variants on that step's comment bubble.", "Primero elige o guarda un paso de respuesta en comentario; esta operación agrega variantes en la burbuja de ese paso.")
    };
}

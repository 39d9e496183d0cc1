using System.Collections.Generic;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// English and Spanish strings for the Keyword screens
/// (guided flow editor, library palette, save as template).
/// </summary>
public static class InstagramFlowEditorPaletteLocaleResources
{
    /// <summary>
    /// Resource key mapped to its English and Spanish text.
    /// </summary>
    public static IReadOnlyDictionary<string, (string En, string Es)> Resources { get; } =
        new Dictionary<string, (string En, string Es)>
        {
            // This dictionary uses the same (En, Es) tuple shape as the other resource classes, and
            // its keys must not collide with theirs. The ButtonAdded, PhraseAssignedNudge and
            // PhraseSetText texts use the named token {n} rather than a numbered slot. Because of
            // that, string.Format would not fill it and would throw a FormatException on the brace,
            // so the token has to be replaced by plain text substitution. Both languages must keep
            // the token spelled exactly as {n}.
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.DragHandle"] = ("Drag to reorder", "Arrastra para reordenar"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Empty.StartFromRecipe"] = ("…or start from a recipe", "…o empieza desde una receta"),

            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.Title"] = ("Library", "Biblioteca"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.Hint"] = ("Drag a button or a phrase onto a message — or click a message to select it and then click an item.", "Arrastra un botón o una frase sobre un mensaje — o haz clic en un mensaje para seleccionarlo y luego haz clic en un elemento."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.Buttons"] = ("Buttons", "Botones"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.Phrases"] = ("Phrases", "Frases"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.Loading"] = ("Loading…", "Cargando…"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.Empty"] = ("Nothing saved yet.", "Aún no hay elementos guardados."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.Error"] = ("The library could not be loaded.", "No se pudo cargar la biblioteca."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.Refresh"] = ("Refresh", "Actualizar"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.Manage"] = ("Manage library", "Administrar biblioteca"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.SelectStepFirst"] = ("First click a message card to select it, then click the item to insert it there.", "Primero haz clic en una tarjeta de mensaje para seleccionarla y luego haz clic en el elemento para insertarlo ahí."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.ButtonAdded"] = ("Button added as an answer of message {n}.", "Botón agregado como respuesta del mensaje {n}."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.PhraseAssignedNudge"] = ("Phrase assigned to a nudge of message {n}.", "Frase asignada a un recordatorio del mensaje {n}."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Library.PhraseSetText"] = ("Phrase set as the text of message {n}.", "La frase quedó como texto del mensaje {n}."),

            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.SaveTemplate.ModalTitle"] = ("Save this conversation as a template", "Guardar esta conversación como plantilla"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.SaveTemplate.ModalHint"] = ("Templates show up in the recipe gallery, so you can reuse this conversation in other keywords.", "Las plantillas aparecen en la galería de recetas, para que reutilices esta conversación en otras palabras clave."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.SaveTemplate.NameRequired"] = ("Type a name for the template.", "Escribe un nombre para la plantilla."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.SaveTemplate.Error"] = ("The template could not be saved.", "No se pudo guardar la plantilla.")
        };
}

/*
 * Holds the English and Spanish text for the admin screens that manage a reusable button and
 * re-ask phrase library, the guided-flow editor, and the conversation settings, each entry keyed
 * by a resource name. The table is built by a private method that the static property initializer
 * calls once, when the type's statics are first initialized, and every later read of the property
 * returns that same instance. Each value is a named tuple, so a caller picks a language by reading
 * `En` or `Es`. Nothing in this class picks a language, loads the text into a store, or fills in
 * placeholders; it only supplies the pairs.
 */
using System.Collections.Generic;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// English / Spanish resource pairs for the library, flow editor and conversation settings screens.
/// </summary>
public static class InstagramLibraryLocaleResources
{
    /// <summary>
    /// Gets the resource pairs keyed by resource name.
    /// </summary>
    public static IReadOnlyDictionary<string, (string En, string Es)> Resources { get; } = BuildResources();

    /// <summary>
    /// Creates a fresh dictionary on every call, but the only caller shown is the property
    /// initializer above, so in practice it runs once per process. Keeping the construction in a
    /// method rather than inline leaves the property as a single expression. The numbers that
    /// appear in several messages are typed straight into the strings and not read from any
    /// constant here: 13 buttons, 20 answers, 50 messages, waits of 1 to 43200 minutes, 1 to 10
    /// nudges, 0 to 10 reprompts, and 200, 400, 500 or 1000 characters. If any of those limits
    /// change, the English and Spanish text must both be edited by hand.
    /// </summary>
    private static IReadOnlyDictionary<string, (string En, string Es)> BuildResources()
    {
        // The index initializer syntax `[key] = value` assigns through the indexer rather than
        // calling Add. A repeated key therefore does not throw; the later entry silently replaces
        // the earlier one and the earlier text is lost. For example, two
        // `Library.Button.BackToList` lines would leave only the second pair. The dictionary uses
        // the default string comparer, which is ordinal and case-sensitive, so `Library.Intro` and
        // `library.intro` would be two separate entries. Lookups must use the exact spelling.
        // Enumeration order is not guaranteed by `Dictionary`, so no caller should rely on entries
        // coming back in the order they are written here.
        var resources = new Dictionary<string, (string En, string Es)>
        {
            // Entries are grouped by key prefix, with blank lines between groups: library list and
            // tabs, `Library.Button.*`, `Library.Phrase.*`, then the conversation settings, health
            // labels, `Flow.Validation.*` and `Flow.Editor.*`. One key,
            // `Security.Permission.Misc.InstagramAutomation.Library`, sits outside the plugin
            // prefix, so code that filters by prefix would not see it. Some pairs repeat the same
            // word in both languages, such as `Payload`. Tokens such as `{hint}`, `{n}` and
            // `{max}` are plain characters in these strings; whatever reads them must replace
            // them. The English and Spanish versions of a message must keep the same tokens, or
            // one language will show a raw placeholder.
            ["Plugins.Misc.InstagramAutomation.Menu.Library"] = (
                "Library",
                "Biblioteca"),
            ["Plugins.Misc.InstagramAutomation.Library.List.Title"] = (
                "Library",
                "Biblioteca"),
            ["Plugins.Misc.InstagramAutomation.Library.Intro"] = (
                "Reusable buttons and re-ask phrases for your guided flows. Create them once here and pick them from any flow; a saved flow keeps a snapshot, so editing a library item never rewrites flows you already built.",
                "Botones y frases de re-pregunta reutilizables para tus flujos guiados. Créalos una vez aquí y elígelos desde cualquier flujo; un flujo guardado conserva una copia, así que editar un elemento de la biblioteca nunca reescribe los flujos que ya armaste."),
            ["Plugins.Misc.InstagramAutomation.Library.Tab.Buttons"] = (
                "Buttons",
                "Botones"),
            ["Plugins.Misc.InstagramAutomation.Library.Tab.Phrases"] = (
                "Re-ask phrases",
                "Frases de re-pregunta"),
            ["Security.Permission.Misc.InstagramAutomation.Library"] = (
                "Instagram Automation. Manage the flow library",
                "Instagram Automation. Gestionar la biblioteca de flujos"),

            ["Plugins.Misc.InstagramAutomation.Library.Button.AddNew"] = (
                "Add a new button",
                "Agregar un botón"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.EditDetails"] = (
                "Edit button",
                "Editar botón"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.BackToList"] = (
                "back to library",
                "volver a la biblioteca"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Actions"] = (
                "Actions",
                "Acciones"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Created"] = (
                "The button has been added successfully.",
                "El botón se agregó correctamente."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Updated"] = (
                "The button has been updated successfully.",
                "El botón se actualizó correctamente."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Deleted"] = (
                "The button has been deleted successfully.",
                "El botón se eliminó correctamente."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.NotFound"] = (
                "The button was not found.",
                "No se encontró el botón."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Delete.Confirm"] = (
                "Delete this button from the library? Flows that already use it keep their snapshot and are not affected.",
                "¿Eliminar este botón de la biblioteca? Los flujos que ya lo usan conservan su copia y no se ven afectados."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Buttons.Toggle"] = (
                "Toggle active",
                "Activar/desactivar"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Label"] = (
                "Label",
                "Etiqueta"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Label.Hint"] = (
                "The text shown on the button. It is also matched when the user types it.",
                "El texto que se muestra en el botón. También se reconoce cuando el usuario lo escribe."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Label.Required"] = (
                "The label is required.",
                "La etiqueta es obligatoria."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Payload"] = (
                "Payload",
                "Payload"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Payload.Hint"] = (
                "Optional value sent back when the button is tapped. Leave blank to use the label.",
                "Valor opcional que se envía cuando se toca el botón. Déjalo vacío para usar la etiqueta."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Synonyms"] = (
                "Synonyms",
                "Sinónimos"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Synonyms.Hint"] = (
                "Alternative phrases that also match this button, one per line (accents and case are ignored).",
                "Frases alternativas que también activan este botón, una por línea (se ignoran acentos y mayúsculas)."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Description"] = (
                "Description",
                "Descripción"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Description.Hint"] = (
                "Optional internal note shown only in this list.",
                "Nota interna opcional que solo se muestra en esta lista."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Active"] = (
                "Active",
                "Activo"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.Active.Hint"] = (
                "Only active buttons appear in the picker.",
                "Solo los botones activos aparecen en el selector."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.DisplayOrder"] = (
                "Display order",
                "Orden de visualización"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.DisplayOrder.Hint"] = (
                "Items are listed in ascending display order.",
                "Los elementos se listan en orden ascendente."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Fields.InUse"] = (
                "In use",
                "En uso"),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Validation.Label.Length"] = (
                "The label must be 1 to 200 characters.",
                "La etiqueta debe tener de 1 a 200 caracteres."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Validation.Payload.Length"] = (
                "The payload cannot exceed 200 characters.",
                "El payload no puede superar 200 caracteres."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Validation.Synonyms.Length"] = (
                "Each synonym must be 1 to 200 characters.",
                "Cada sinónimo debe tener de 1 a 200 caracteres."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Validation.Synonyms.TooMany"] = (
                "Add at most 30 synonyms.",
                "Agrega como máximo 30 sinónimos."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Validation.Description.Length"] = (
                "The description cannot exceed 400 characters.",
                "La descripción no puede superar 400 caracteres."),
            ["Plugins.Misc.InstagramAutomation.Library.Button.Validation.DisplayOrder.Invalid"] = (
                "The display order cannot be negative.",
                "El orden de visualización no puede ser negativo."),

            ["Plugins.Misc.InstagramAutomation.Library.Phrase.AddNew"] = (
                "Add a new phrase",
                "Agregar una frase"),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.EditDetails"] = (
                "Edit phrase",
                "Editar frase"),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.BackToList"] = (
                "back to library",
                "volver a la biblioteca"),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Actions"] = (
                "Actions",
                "Acciones"),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Created"] = (
                "The phrase has been added successfully.",
                "La frase se agregó correctamente."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Updated"] = (
                "The phrase has been updated successfully.",
                "La frase se actualizó correctamente."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Deleted"] = (
                "The phrase has been deleted successfully.",
                "La frase se eliminó correctamente."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.NotFound"] = (
                "The phrase was not found.",
                "No se encontró la frase."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Delete.Confirm"] = (
                "Delete this phrase from the library? Flows that already use it keep their snapshot and are not affected.",
                "¿Eliminar esta frase de la biblioteca? Los flujos que ya la usan conservan su copia y no se ven afectados."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Buttons.Toggle"] = (
                "Toggle active",
                "Activar/desactivar"),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Text"] = (
                "Phrase",
                "Frase"),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Text.Hint"] = (
                "The message sent to nudge a user who went quiet.",
                "El mensaje que se envía para animar a un usuario que dejó de responder."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Text.Required"] = (
                "The phrase is required.",
                "La frase es obligatoria."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Description"] = (
                "Description",
                "Descripción"),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Description.Hint"] = (
                "Optional internal note shown only in this list.",
                "Nota interna opcional que solo se muestra en esta lista."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Active"] = (
                "Active",
                "Activo"),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.Active.Hint"] = (
                "Only active phrases appear in the picker.",
                "Solo las frases activas aparecen en el selector."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.DisplayOrder"] = (
                "Display order",
                "Orden de visualización"),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.DisplayOrder.Hint"] = (
                "Items are listed in ascending display order.",
                "Los elementos se listan en orden ascendente."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Fields.InUse"] = (
                "In use",
                "En uso"),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Validation.Text.Length"] = (
                "The phrase must be 1 to 500 characters.",
                "La frase debe tener de 1 a 500 caracteres."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Validation.Description.Length"] = (
                "The description cannot exceed 400 characters.",
                "La descripción no puede superar 400 caracteres."),
            ["Plugins.Misc.InstagramAutomation.Library.Phrase.Validation.DisplayOrder.Invalid"] = (
                "The display order cannot be negative.",
                "El orden de visualización no puede ser negativo."),

            ["Plugins.Misc.InstagramAutomation.Library.Inline.Error"] = (
                "The item could not be created. Open the Library to add it.",
                "No se pudo crear el elemento. Abre la Biblioteca para agregarlo."),
            ["Plugins.Misc.InstagramAutomation.Configuration.Conversation"] = (
                "Conversation handling",
                "Manejo de conversación"),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowDefaultReaskAfterMinutes"] = (
                "Wait before each nudge (minutes)",
                "Espera antes de cada recordatorio (minutos)"),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowDefaultReaskAfterMinutes.Hint"] = (
                "Default wait used to pre-fill a step's re-ask before sending a nudge to a silent user.",
                "Espera predeterminada para pre-llenar la re-pregunta de un paso antes de enviar un recordatorio a un usuario en silencio."),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowDefaultReaskAfterMinutes.Invalid"] = (
                "Enter a value between 1 and 43200.",
                "Ingresa un valor entre 1 y 43200."),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowDefaultReaskRetries"] = (
                "Number of nudges",
                "Número de recordatorios"),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowDefaultReaskRetries.Hint"] = (
                "Default number of nudges used to pre-fill a step's re-ask ladder.",
                "Número de recordatorios predeterminado para pre-llenar la escalera de re-pregunta de un paso."),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowDefaultReaskRetries.Invalid"] = (
                "Enter a value between 1 and 10.",
                "Ingresa un valor entre 1 y 10."),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowMismatchMaxReprompts"] = (
                "Max reprompts on unmatched reply",
                "Máx. reintentos ante respuesta no reconocida"),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowMismatchMaxReprompts.Hint"] = (
                "How many times a step is re-offered when the user replies with something that does not match before the conversation is closed politely. 0 closes on the first unmatched reply.",
                "Cuántas veces se vuelve a ofrecer un paso cuando el usuario responde algo que no coincide, antes de cerrar la conversación con cortesía. 0 cierra al primer mensaje no reconocido."),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowMismatchMaxReprompts.Invalid"] = (
                "Enter a value between 0 and 10.",
                "Ingresa un valor entre 0 y 10."),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowDefaultClosingText"] = (
                "Default closing message",
                "Mensaje de cierre predeterminado"),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowDefaultClosingText.Hint"] = (
                "Sent when a conversation closes after the user goes silent or keeps replying off-topic. A step can override it.",
                "Se envía cuando una conversación se cierra porque el usuario deja de responder o sigue respondiendo fuera de tema. Un paso puede anularlo."),
            ["Plugins.Misc.InstagramAutomation.Fields.FlowDefaultClosingText.Invalid"] = (
                "The closing message cannot exceed 1000 characters.",
                "El mensaje de cierre no puede superar 1000 caracteres."),
            ["Plugins.Misc.InstagramAutomation.Flow.Reask.DefaultClosing"] = (
                "Thanks for your time! If you have any questions, write to us anytime.",
                "¡Gracias por tu tiempo! Si tienes cualquier duda, escríbenos cuando quieras."),
            ["Plugins.Misc.InstagramAutomation.Flow.Mismatch.Nudge"] = (
                "Sorry, I didn't get that. Please reply: {hint}",
                "No te entendí. Por favor responde: {hint}"),
            ["Plugins.Misc.InstagramAutomation.Flow.Mismatch.NudgeGeneric"] = (
                "Sorry, I didn't get that. Please try again.",
                "No te entendí, intenta de nuevo."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Health"] = (
                "Flow health",
                "Salud del flujo"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Health.None"] = (
                "No flow",
                "Sin flujo"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Health.Ok"] = (
                "Healthy",
                "Saludable"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Health.Warning"] = (
                "Has warnings",
                "Con avisos"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Health.Error"] = (
                "Needs attention",
                "Requiere atención"),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.Summary"] = (
                "The flow has problems that prevent it from running. Fix the highlighted steps.",
                "El flujo tiene problemas que impiden su ejecución. Corrige los pasos marcados."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.NoSteps"] = (
                "Add at least one message to the flow.",
                "Agrega al menos un mensaje al flujo."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.MissingStepKey"] = (
                "Every message must have a key.",
                "Cada mensaje debe tener una clave."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.DuplicateStepKey"] = (
                "Two messages share the same key.",
                "Dos mensajes comparten la misma clave."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.StepWithoutContent"] = (
                "A message needs text, a link or an answer to continue.",
                "Un mensaje necesita texto, un enlace o una respuesta para continuar."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.InvalidResourceUrl"] = (
                "A message link must be a valid http(s) URL.",
                "El enlace de un mensaje debe ser una URL http(s) válida."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.NonTerminalWithoutTransition"] = (
                "A non-final message has no way to continue. Add an answer or mark it as the end.",
                "Un mensaje no final no tiene forma de continuar. Agrega una respuesta o márcalo como fin."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.TransitionUnknownNextStep"] = (
                "An answer points to a message that does not exist.",
                "Una respuesta apunta a un mensaje que no existe."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.TransitionInvalidMode"] = (
                "An answer has an invalid mode.",
                "Una respuesta tiene un modo inválido."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.TextTransitionWithoutExpected"] = (
                "A typed answer needs at least one expected phrase.",
                "Una respuesta por texto necesita al menos una frase esperada."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.ButtonTransitionWithoutLabel"] = (
                "A button answer needs a label.",
                "Una respuesta por botón necesita una etiqueta."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.TooManyButtonTransitions"] = (
                "A message has more than 13 buttons (Instagram limit).",
                "Un mensaje tiene más de 13 botones (límite de Instagram)."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.TooManyTransitions"] = (
                "A message has more than 20 answers.",
                "Un mensaje tiene más de 20 respuestas."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.TooManySteps"] = (
                "The flow has more than 50 messages.",
                "El flujo tiene más de 50 mensajes."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.StartStepMissing"] = (
                "The start message does not exist.",
                "El mensaje inicial no existe."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.UnreachableTerminal"] = (
                "A message cannot reach an end of the flow.",
                "Un mensaje no puede llegar a un fin del flujo."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.OrphanStep"] = (
                "A message cannot be reached from the start.",
                "Un mensaje no se puede alcanzar desde el inicio."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.NoReachableTerminal"] = (
                "The flow has no reachable end. Mark a final message.",
                "El flujo no tiene un fin alcanzable. Marca un mensaje final."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.ReaskInvalidAfterMinutes"] = (
                "The re-ask wait must be between 1 and 43200 minutes.",
                "La espera de re-pregunta debe estar entre 1 y 43200 minutos."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.ReaskInvalidRetries"] = (
                "The re-ask attempts must be between 1 and 10.",
                "Los intentos de re-pregunta deben estar entre 1 y 10."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.ReaskAttemptsCountMismatch"] = (
                "The number of re-ask phrases must match the attempts.",
                "El número de frases de re-pregunta debe coincidir con los intentos."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.ReaskAttemptWithoutText"] = (
                "A re-ask attempt has no phrase.",
                "Un intento de re-pregunta no tiene frase."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.ReaskClosingTooLong"] = (
                "The closing message is too long.",
                "El mensaje de cierre es demasiado largo."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.ExpectedTooLong"] = (
                "An expected phrase is too long (max 200).",
                "Una frase esperada es demasiado larga (máx. 200)."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.ReaskAfterMinutesExceedsWindow"] = (
                "The re-ask wait must be within the messaging window, otherwise the conversation closes before the nudge can be sent.",
                "La espera de re-pregunta debe ocurrir dentro de la ventana de mensajería; si no, la conversación se cierra antes de poder enviar el aviso."),
            ["Plugins.Misc.InstagramAutomation.Flow.Validation.TransitionWithoutTarget"] = (
                "An answer has content but no destination message, so it leads nowhere. Pick where it should continue or remove it.",
                "Una respuesta tiene contenido pero no apunta a ningún mensaje, así que no lleva a ningún lado. Elige a dónde debe continuar o elimínala."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transitions.Title"] = (
                "How the conversation continues",
                "Cómo continúa la conversación"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transitions.Hint"] = (
                "Each answer is a way for the person to move forward. Text mode matches what they write; button mode shows a tappable button (the tap also sends its label as text).",
                "Cada respuesta es una forma de avanzar. El modo texto reconoce lo que escriben; el modo botón muestra un botón tappable (el tap también envía su etiqueta como texto)."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.Add"] = (
                "Add answer",
                "Agregar respuesta"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.Remove"] = (
                "Remove answer",
                "Quitar respuesta"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.Mode"] = (
                "Mode",
                "Modo"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.Mode.Text"] = (
                "Text",
                "Texto"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.Mode.Button"] = (
                "Button",
                "Botón"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.Mode.Button.Note"] = (
                "The tap sends the button label as text.",
                "El tap envía la etiqueta del botón como texto."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.Expected"] = (
                "Phrases that count as this answer (one per line)",
                "Frases que cuentan como esta respuesta (una por línea)"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.Expected.Hint"] = (
                "Accents and capitalization are ignored. Use * on its own line to accept any reply.",
                "Se ignoran acentos y mayúsculas. Usa * en su propia línea para aceptar cualquier respuesta."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.NextStep"] = (
                "Then go to",
                "Luego ir a"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.ChooseButton"] = (
                "Choose button",
                "Elegir botón"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.ChangeButton"] = (
                "Change",
                "Cambiar"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.SwitchToText"] = (
                "Remove (use text)",
                "Quitar (usar texto)"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.NoButton"] = (
                "No button chosen yet.",
                "Aún no eliges un botón."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Transition.SynonymsLabel"] = (
                "also accepts:",
                "también acepta:"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Snapshot.Dirty"] = (
                "This item changed in the library.",
                "Este elemento cambió en la biblioteca."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Snapshot.Update"] = (
                "Update from library",
                "Actualizar desde la biblioteca"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Reask.Toggle"] = (
                "Ask again if the person goes quiet",
                "Volver a preguntar si la persona se queda en silencio"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Reask.Hint"] = (
                "Sends gentle nudges while there is no reply, then a closing message when they are used up.",
                "Envía recordatorios suaves mientras no haya respuesta y un mensaje de cierre cuando se agotan."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Reask.AfterMinutes"] = (
                "Wait before each nudge (minutes)",
                "Espera antes de cada recordatorio (minutos)"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Reask.Retries"] = (
                "Number of nudges",
                "Número de recordatorios"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Reask.Attempt"] = (
                "Nudge {n}",
                "Recordatorio {n}"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Reask.ChoosePhrase"] = (
                "Choose phrase",
                "Elegir frase"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Reask.ChangePhrase"] = (
                "Change",
                "Cambiar"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Reask.NoPhrase"] = (
                "No phrase chosen yet.",
                "Aún no eliges una frase."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Reask.ClosingText"] = (
                "Closing message when there is still no reply",
                "Mensaje de cierre cuando sigue sin haber respuesta"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Reask.ClosingText.Hint"] = (
                "Leave blank to use the global default closing message.",
                "Déjalo vacío para usar el mensaje de cierre global."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.NoExit"] = (
                "No exit",
                "Sin salida"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.NoExitTitle"] = (
                "This message is not the final one but has no answer that leads anywhere, so the conversation would get stuck here.",
                "Este mensaje no es el final pero no tiene una respuesta que lleve a otro lado, así que la conversación se quedaría atorada aquí."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.NeedsPhrase"] = (
                "Add at least one phrase for this answer.",
                "Agrega al menos una frase para esta respuesta."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.NeedsNudgePhrase"] = (
                "Choose a phrase for every nudge.",
                "Elige una frase para cada recordatorio."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.SummaryOne"] = (
                "1 message can't continue the conversation. Fix the highlighted step before saving.",
                "1 mensaje no puede continuar la conversación. Corrige el paso marcado antes de guardar."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.SummaryMany"] = (
                "{n} messages can't continue the conversation. Fix the highlighted steps before saving.",
                "{n} mensajes no pueden continuar la conversación. Corrige los pasos marcados antes de guardar."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.Review"] = (
                "Review",
                "Revisar"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.NeedsButton"] = (
                "Choose a button from the library for this answer.",
                "Elige un botón de la biblioteca para esta respuesta."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.NoTarget"] = (
                "This answer has content but no destination message. Pick where it continues or remove it.",
                "Esta respuesta tiene contenido pero no apunta a ningún mensaje. Elige a dónde continúa o elimínala."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.TooManyButtons"] = (
                "This message has more buttons than Instagram allows ({n}/{max}).",
                "Este mensaje tiene más botones de los que permite Instagram ({n}/{max})."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.TooManyTransitions"] = (
                "This message has too many answers ({n}/{max}).",
                "Este mensaje tiene demasiadas respuestas ({n}/{max})."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.TooManySteps"] = (
                "The flow has more than {max} messages.",
                "El flujo tiene más de {max} mensajes."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.RetriesRange"] = (
                "The number of nudges must be between 1 and 10.",
                "El número de recordatorios debe estar entre 1 y 10."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.ExpectedTooLong"] = (
                "A phrase is too long (max {max} characters).",
                "Una frase es demasiado larga (máx. {max} caracteres)."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.ClosingTooLong"] = (
                "The closing message is too long (max {max} characters).",
                "El mensaje de cierre es demasiado largo (máx. {max} caracteres)."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.DuplicateKey"] = (
                "Two messages share the same internal key.",
                "Dos mensajes comparten la misma clave interna."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.InvalidResourceUrl"] = (
                "The link must be a valid http(s) URL.",
                "El enlace debe ser una URL http(s) válida."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.AfterMinutesWindow"] = (
                "The nudge wait is longer than the messaging window, so it would never be sent.",
                "La espera del recordatorio es mayor que la ventana de mensajería, así que nunca se enviaría."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.AfterMinutesRange"] = (
                "The nudge wait must be at least 1 minute.",
                "La espera del recordatorio debe ser de al menos 1 minuto."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Validation.ButtonCount"] = (
                "{n}/{max} buttons",
                "{n}/{max} botones"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.Button.Title"] = (
                "Choose a button",
                "Elegir un botón"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.Phrase.Title"] = (
                "Choose a phrase",
                "Elegir una frase"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.Search"] = (
                "Search by name",
                "Buscar por nombre"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.Loading"] = (
                "Loading…",
                "Cargando…"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.Empty"] = (
                "Nothing here yet. Create the first one below.",
                "Aún no hay nada. Crea el primero abajo."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.Error"] = (
                "The list could not be loaded.",
                "No se pudo cargar la lista."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.Use"] = (
                "Use",
                "Usar"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.NewButtonPlaceholder"] = (
                "New button text",
                "Texto del botón nuevo"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.NewPhrasePlaceholder"] = (
                "New phrase",
                "Frase nueva"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.Create"] = (
                "Create and use",
                "Crear y usar"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.OpenLibrary"] = (
                "It could not be created here. Open the Library to add it.",
                "No se pudo crear aquí. Abre la Biblioteca para agregarlo."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.OpenLibraryLink"] = (
                "Open the Library",
                "Abrir la Biblioteca"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.AccessDenied"] = (
                "You do not have permission to use the library here.",
                "No tienes permiso para usar la biblioteca aquí."),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Picker.CreateNote"] = (
                "A button created here matches only its own text. To make it also recognize variants, add synonyms in the",
                "Un botón creado aquí solo reconoce su propio texto. Para que también reconozca variantes, agrega sinónimos en la"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Preview.AnyReply"] = (
                "any reply",
                "cualquier respuesta"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Preview.NoDestination"] = (
                "This answer has no destination yet.",
                "Esta respuesta aún no tiene destino.")
        };

        // Returns the `Dictionary` typed as `IReadOnlyDictionary`, with no copy made, so callers
        // of the property get the read-only interface over the very instance built above. Adding a
        // pair means adding one more indexer line inside the initializer. The property then
        // exposes it with no other change in this class.
        return resources;
    }
}

/*
 * Holds the English and Spanish texts for the keyword duplicate action, the trigger test panel,
 * the match mode examples, the post picker card, the response mode diagram, the DM length counter
 * and the reply preview, as one lookup keyed by resource name. The dictionary is built once, when
 * the static property initializer runs, and each key yields an (En, Es) pair. Several values carry
 * numbered slots such as {0} and {1} meant for string.Format, so the English and Spanish text of
 * each entry must keep the same slots.
 */
using System.Collections.Generic;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// English and Spanish strings for the Keyword screens
/// (duplicate, trigger test, clean post picker and the preview counters).
/// </summary>
public static class InstagramKeywordTriggerTestLocaleResources
{
    /// <summary>
    /// Resource key mapped to its English and Spanish text.
    /// </summary>
    public static IReadOnlyDictionary<string, (string En, string Es)> Resources { get; } =
        new Dictionary<string, (string En, string Es)>
        {
            // Entries are set through the indexer, so a key repeated in this initializer would not
            // throw but would silently keep only its last value. CopySuffix takes one argument, so
            // a name of "Promo" becomes "Promo (copy)". The NoMatch.Contains text uses only {1}
            // while its Word and Exact siblings use both {0} and {1}. string.Format ignores unused
            // arguments but throws FormatException when a slot number has no matching argument, so
            // each NoMatch text needs at least two arguments. The curly and angle quotation marks
            // are plain characters, not format braces.
            ["Plugins.Misc.InstagramAutomation.Keyword.Duplicate"] = ("Duplicate", "Duplicar"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Duplicate.CopySuffix"] = ("{0} (copy)", "{0} (copia)"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Duplicated"] = ("The keyword has been duplicated. You are editing the copy; it stays inactive until you activate it.", "La palabra clave se duplicó. Estás editando la copia; permanece inactiva hasta que la actives."),

            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Title"] = ("Test your trigger", "Prueba tu disparador"),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Hint"] = ("Type a comment as your audience would write it and check whether this keyword fires. It uses the exact same matching as the automation.", "Escribe un comentario como lo escribiría tu audiencia y comprueba si esta palabra clave se activa. Usa exactamente la misma coincidencia que la automatización."),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Placeholder"] = ("Type a test comment…", "Escribe un comentario de prueba…"),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Button"] = ("Test", "Probar"),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Testing"] = ("Checking…", "Comprobando…"),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.MissingKeyword"] = ("Enter the keyword first.", "Primero escribe la palabra clave."),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.MissingSample"] = ("Type a test comment to check.", "Escribe un comentario de prueba para comprobar."),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Matched"] = ("It matches: “{0}” triggers this keyword (match mode: {1}).", "Coincide: «{0}» activa esta palabra clave (modo de coincidencia: {1})."),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.NoMatch.Word"] = ("No match: with “{0}”, the comment must contain “{1}” as a whole word.", "No coincide: con «{0}», el comentario debe contener «{1}» como palabra completa."),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.NoMatch.Contains"] = ("No match: the comment does not contain “{1}”.", "No coincide: el comentario no contiene «{1}»."),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.NoMatch.Exact"] = ("No match: with “{0}”, the comment must be exactly “{1}”.", "No coincide: con «{0}», el comentario debe ser exactamente «{1}»."),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Hint.Accents"] = ("Tip: it would match with “Normalize accents” turned on.", "Sugerencia: coincidiría con «Normalizar acentos» activado."),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Hint.Contains"] = ("Tip: it would match with the “{0}” match mode.", "Sugerencia: coincidiría con el modo de coincidencia «{0}»."),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Error"] = ("The test could not run. Try again.", "No se pudo ejecutar la prueba. Inténtalo de nuevo."),

            ["Plugins.Misc.InstagramAutomation.Keyword.MatchExample.Word"] = ("Example: “repo” matches “send me the repo” but not “repository”.", "Ejemplo: «repo» coincide con «pásame el repo», pero no con «repositorio»."),
            ["Plugins.Misc.InstagramAutomation.Keyword.MatchExample.Contains"] = ("Example: “repo” matches “send me the repo” and also “repository”.", "Ejemplo: «repo» coincide con «pásame el repo» y también con «repositorio»."),
            ["Plugins.Misc.InstagramAutomation.Keyword.MatchExample.Exact"] = ("Example: only a comment that is exactly “repo” matches.", "Ejemplo: solo coincide un comentario que sea exactamente «repo»."),

            ["Plugins.Misc.InstagramAutomation.Keyword.Fields.Post"] = ("Post", "Publicación"),
            ["Plugins.Misc.InstagramAutomation.Keyword.PostCard.Any"] = ("Any post from the account", "Cualquier publicación de la cuenta"),
            ["Plugins.Misc.InstagramAutomation.Keyword.PostCard.AnyHint"] = ("The keyword fires on comments of any post.", "La palabra clave se activa en los comentarios de cualquier publicación."),
            ["Plugins.Misc.InstagramAutomation.Keyword.PostCard.Specific"] = ("Specific post", "Publicación específica"),
            ["Plugins.Misc.InstagramAutomation.Keyword.PostCard.Change"] = ("Change post", "Cambiar publicación"),
            ["Plugins.Misc.InstagramAutomation.Keyword.PostCard.Clear"] = ("Use any post", "Usar cualquier publicación"),
            ["Plugins.Misc.InstagramAutomation.Keyword.PostCard.Advanced"] = ("Advanced: post ID", "Avanzado: ID de la publicación"),

            ["Plugins.Misc.InstagramAutomation.Keyword.ResponseMode.Diagram.Comment"] = ("Comment", "Comentario"),
            ["Plugins.Misc.InstagramAutomation.Keyword.ResponseMode.Diagram.Reply"] = ("Public reply", "Respuesta pública"),
            ["Plugins.Misc.InstagramAutomation.Keyword.ResponseMode.Diagram.Dm"] = ("DM", "DM"),
            ["Plugins.Misc.InstagramAutomation.Keyword.ResponseMode.Diagram.Conversation"] = ("Conversation", "Conversación"),
            ["Plugins.Misc.InstagramAutomation.Keyword.DmText.Counter.Over"] = ("Instagram direct messages allow up to {0} characters.", "Los mensajes directos de Instagram permiten hasta {0} caracteres."),

            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Preview.TitleReply"] = ("Reply preview", "Vista previa de la respuesta"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Preview.CommentStamp"] = ("Comment on your post", "Comentario en tu publicación"),
            ["Plugins.Misc.InstagramAutomation.Flow.Editor.Preview.DmStamp"] = ("Direct message", "Mensaje directo")
        };
}

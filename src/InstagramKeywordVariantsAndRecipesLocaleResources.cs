/*
 * Holds the English and Spanish texts for the keyword screens as one static table, built once when
 * the type is first used and exposed only as a read-only dictionary. Each key is a dotted resource
 * name, and each value pairs the English text (En) with the Spanish one (Es). Several texts are
 * format strings whose {0} and {1} placeholders appear in both languages in the same order. In
 * TestTrigger.Matched.Variant, for example, {0} is the variant and {1} the match mode, so one set
 * of arguments fills either text.
 */
using System.Collections.Generic;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// English and Spanish strings for the Keyword screens
/// (trigger variants, reply chips, recipe gallery and the example onboarding).
/// </summary>
public static class InstagramKeywordVariantsAndRecipesLocaleResources
{
    /// <summary>
    /// Resource key mapped to its English and Spanish text.
    /// </summary>
    public static IReadOnlyDictionary<string, (string En, string Es)> Resources { get; } =
        new Dictionary<string, (string En, string Es)>
        {
            // Entries use indexer assignment, so a key written twice does not fail: the later pair
            // silently replaces the earlier one. The 400-character limit in VariantTooLong is
            // literal text, not a placeholder like the {0} count in TooManyVariants, so a change
            // to it must be made in both languages. Example.Variants holds one variant per line,
            // three in each language. Its first line repeats Example.Trigger (guide, guía), in
            // keeping with the chip hint that the first chip is the main trigger.
            ["Plugins.Misc.InstagramAutomation.Keyword.Fields.KeywordVariants"] = ("Trigger variants", "Variantes del disparador"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Fields.KeywordVariants.Hint"] = ("Every way your audience could write the trigger. A comment matching any variant fires this keyword.", "Todas las formas en que tu audiencia podría escribir el disparador. Un comentario que coincida con cualquier variante activa esta palabra clave."),

            ["Plugins.Misc.InstagramAutomation.Keyword.Chips.Hint"] = ("Add the variations your audience could write: “price”, “prices”, “how much”. Press Enter or comma to add each one; the first chip is the main trigger.", "Agrega las variantes que tu audiencia podría escribir: «precio», «precios», «cuánto cuesta». Presiona Enter o coma para agregar cada una; el primer chip es el disparador principal."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Chips.AddPlaceholder"] = ("Type a variant and press Enter…", "Escribe una variante y presiona Enter…"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Chips.Primary"] = ("Main trigger", "Disparador principal"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Chips.Remove"] = ("Remove", "Quitar"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Validation.VariantTooLong"] = ("Each trigger variant must be 400 characters or fewer.", "Cada variante del disparador debe tener 400 caracteres o menos."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Validation.TooManyVariants"] = ("Use at most {0} trigger variants.", "Usa como máximo {0} variantes del disparador."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Grid.VariantsTitle"] = ("{0} trigger variants", "{0} variantes del disparador"),

            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.Matched.Variant"] = ("It matches: the variant “{0}” triggers this keyword (match mode: {1}).", "Coincide: la variante «{0}» activa esta palabra clave (modo de coincidencia: {1})."),
            ["Plugins.Misc.InstagramAutomation.Keyword.TestTrigger.NoMatch.Variants"] = ("No match: none of the {0} trigger variants matched (match mode: {1}).", "No coincide: ninguna de las {0} variantes del disparador coincidió (modo de coincidencia: {1})."),

            ["Plugins.Misc.InstagramAutomation.Keyword.ReplyChips.Counter"] = ("{0} reply variant(s)", "{0} variante(s) de respuesta"),
            ["Plugins.Misc.InstagramAutomation.Keyword.ReplyChips.AddPlaceholder"] = ("Type a public reply variant…", "Escribe una variante de respuesta pública…"),
            ["Plugins.Misc.InstagramAutomation.Keyword.ReplyChips.Add"] = ("Add", "Agregar"),
            ["Plugins.Misc.InstagramAutomation.Keyword.ReplyChips.FromLibrary"] = ("Choose from the library", "Elegir de la biblioteca"),
            ["Plugins.Misc.InstagramAutomation.Keyword.ReplyChips.EditTitle"] = ("Click a variant to edit it", "Haz clic en una variante para editarla"),

            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Button"] = ("Choose a recipe…", "Elegir una receta…"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Title"] = ("Recipe gallery", "Galería de recetas"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Intro"] = ("Ready-made conversations. Pick one as your starting point and edit the texts afterwards.", "Conversaciones listas para usar. Elige una como punto de partida y edita los textos después."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.ReplaceWarning"] = ("Using a recipe replaces the current conversation flow.", "Usar una receta reemplaza el flujo de conversación actual."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Loading"] = ("Loading recipes…", "Cargando recetas…"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Empty"] = ("There are no active flow templates yet. Create one from the Flow templates screen.", "Aún no hay plantillas de flujo activas. Crea una desde la pantalla Plantillas de flujo."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Error"] = ("The recipes could not be loaded. Try again.", "No se pudieron cargar las recetas. Inténtalo de nuevo."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Steps"] = ("{0} step(s)", "{0} paso(s)"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Use"] = ("Use this", "Usar esta"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Applied"] = ("The recipe was applied to the conversation flow.", "La receta se aplicó al flujo de conversación."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.MoreSteps"] = ("+ {0} more step(s)", "+ {0} paso(s) más"),

            ["Plugins.Misc.InstagramAutomation.Keyword.Empty.Title"] = ("Create your first keyword", "Crea tu primera palabra clave"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Empty.Subtitle"] = ("A keyword turns comments on your posts into automatic replies and DM conversations. Start with a ready-made example built from one of your own posts, or from scratch.", "Una palabra clave convierte los comentarios de tus publicaciones en respuestas automáticas y conversaciones por DM. Empieza con un ejemplo listo creado a partir de una de tus publicaciones, o desde cero."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Empty.CreateExample"] = ("Create an example with my data", "Crear ejemplo con mis datos"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Empty.CreateBlank"] = ("Start from scratch", "Crear desde cero"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Empty.NeedAccount"] = ("Connect an Instagram account first to build the example from your posts.", "Conecta primero una cuenta de Instagram para crear el ejemplo con tus publicaciones."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Empty.AccountsLink"] = ("Go to connected accounts", "Ir a cuentas conectadas"),

            ["Plugins.Misc.InstagramAutomation.Keyword.Example.Modal.Title"] = ("Create an example with my data", "Crear ejemplo con mis datos"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Example.Modal.Intro"] = ("Pick one of your posts. We will create a ready-made example keyword on it — inactive, so nothing is sent until you review and activate it.", "Elige una de tus publicaciones. Crearemos una palabra clave de ejemplo lista sobre ella — inactiva, así que no se envía nada hasta que la revises y la actives."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Example.Modal.Account"] = ("Account", "Cuenta"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Example.Trigger"] = ("guide", "guía"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Example.Variants"] = ("guide\ninfo\nsend me the guide", "guía\ninfo\nquiero la guía"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Example.PublicReply1"] = ("Done! Check your DMs 📩", "¡Listo! Revisa tus DM 📩"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Example.PublicReply2"] = ("We just sent it to you by direct message 🙌", "Te lo acabamos de enviar por mensaje directo 🙌"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Example.Created"] = ("Your example keyword is ready. It is inactive: edit the texts, make it yours and activate it when you are done.", "Tu palabra clave de ejemplo está lista. Está inactiva: edita los textos, hazla tuya y actívala cuando termines."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Example.Failed"] = ("The example could not be created. Try again or start from scratch.", "No se pudo crear el ejemplo. Inténtalo de nuevo o crea desde cero."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Example.Badge"] = ("Example", "Ejemplo"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Example.EditNotice"] = ("This keyword is an example created from your data. Edit the texts, then activate it — it stays inactive (and keeps this notice) until you save it.", "Esta palabra clave es un ejemplo creado con tus datos. Edita los textos y luego actívala — permanece inactiva (y con este aviso) hasta que la guardes.")
        };
}

/*
 * A fixed table of localized interface strings, mapping each resource key to a pair of English and
 * Spanish texts. The strings cover the template's response-mode and business-category fields and
 * their hints, hints for the two modes, and labels for the six categories from None to Events.
 * They also cover the recipe gallery's All and My templates filters, its empty-state notes, the
 * mode-mismatch warning and the prompt to write the direct message before saving. The static
 * property initializer builds the dictionary once, when the class is first used. Callers get it as
 * an IReadOnlyDictionary, so they can look entries up but not add or change them.
 */
namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// Locale strings supporting the template gallery, each with an English and a Spanish value.
/// </summary>
public static class InstagramFlowTemplateModeAndCategoryLocaleResources
{
    /// <summary>
    /// Gets the locale resource pairs as (name, English value, Spanish value).
    /// </summary>
    public static IReadOnlyDictionary<string, (string EnglishValue, string SpanishValue)> Resources { get; } =
        new Dictionary<string, (string EnglishValue, string SpanishValue)>
        {
            // Entries use the indexer form of the collection initializer, so a repeated key
            // silently replaces the earlier pair instead of throwing as Add would; keep every key
            // unique. The tuple order is always English first, then Spanish, and readers depend on
            // the EnglishValue and SpanishValue element names. Longer texts are split into
            // literals joined with +, and each forms a single string value. Quoted phrases such as
            // "Save as template" use escaped double quotes. FAQ keeps the same text in both
            // languages.
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.ResponseMode"] =
                ("Response mode", "Modo de respuesta"),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.ResponseMode.Hint"] =
                ("What kind of response this template stores. The gallery only offers a template " +
                    "on keywords that use the same mode.",
                    "Qué tipo de respuesta guarda esta plantilla. La galería solo ofrece una plantilla " +
                    "en palabras clave que usan el mismo modo."),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Mode.PublicAndDm.Hint"] =
                ("One direct message with an optional resource link. Applying it fills the " +
                    "keyword's message and link.",
                    "Un solo mensaje directo con un enlace opcional. Al aplicarla se llenan el " +
                    "mensaje y el enlace de la palabra clave."),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Mode.GuidedFlow.Hint"] =
                ("A step-by-step conversation with buttons and typed answers. Applying it replaces " +
                    "the keyword's flow.",
                    "Una conversación paso a paso con botones y respuestas escritas. Al aplicarla se " +
                    "reemplaza el flujo de la palabra clave."),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.BusinessCategory"] =
                ("Business category", "Categoría de negocio"),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Fields.BusinessCategory.Hint"] =
                ("The goal this recipe serves. The gallery groups templates by category so you " +
                    "find the right one faster.",
                    "El objetivo que persigue esta receta. La galería agrupa las plantillas por " +
                    "categoría para que encuentres la correcta más rápido."),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Category.None"] =
                ("No category", "Sin categoría"),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Category.Leads"] =
                ("Capture prospects", "Captar prospectos"),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Category.Sales"] =
                ("Sell", "Vender"),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Category.Promos"] =
                ("Promotions", "Promociones"),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Category.Faq"] =
                ("FAQ", "FAQ"),
            ["Plugins.Misc.InstagramAutomation.FlowTemplate.Category.Events"] =
                ("Events", "Eventos"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Filter.All"] =
                ("All", "Todas"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Filter.Mine"] =
                ("My templates", "Mis plantillas"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Filter.Empty"] =
                ("No recipes in this category yet.", "Aún no hay recetas en esta categoría."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.Filter.MineEmpty"] =
                ("You have not saved templates of your own yet. Use \"Save as template\" on a " +
                    "keyword's flow to add one.",
                    "Aún no guardas plantillas propias. Usa \"Guardar como plantilla\" en el flujo de " +
                    "una palabra clave para agregar una."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.Recipes.ModeMismatch"] =
                ("This template belongs to a different response mode, so it cannot be applied " +
                    "here. Switch the keyword's mode or pick another recipe.",
                    "Esta plantilla pertenece a otro modo de respuesta, así que no se puede aplicar " +
                    "aquí. Cambia el modo de la palabra clave o elige otra receta."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Flow.SaveTemplate.DmRequired"] =
                ("Write the direct message before saving it as a template.",
                    "Escribe el mensaje directo antes de guardarlo como plantilla.")
        };
}

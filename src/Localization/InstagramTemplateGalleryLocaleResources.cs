/*
 * Maps each template gallery resource name to an English and a Spanish text; a seeding migration
 * writes the text that fits each language into the locale resources. The keys fall into groups:
 * the two rails with their hints, the toolbar, the step detail view, and the business categories.
 * Each category has a short label and a description stored under the same key plus ".Long". One
 * key comes from a constant on TemplateCategoryCatalog rather than a literal, which is why that
 * namespace is imported; any code reading that constant finds the seeded text.
 */
using Nop.Plugin.Misc.InstagramAutomation.Flows.Templates;

namespace Nop.Plugin.Misc.InstagramAutomation.Localization;

/// <summary>
/// English and Spanish texts for the template gallery, its categories and its step detail view.
/// Migration 0017 seeds them.
/// </summary>
public static class InstagramTemplateGalleryLocaleResources
{
    /// <summary>
    /// Format slots must match within each pair. StepTitle takes {0} and {1}, while KeywordsEmpty,
    /// KeywordsLater, StepMessage and AfterReply each take {0}; a Spanish text that dropped or
    /// renumbered a slot would format differently from the English one. Because entries use the
    /// indexer, a constant key equal to a literal key would quietly replace that entry instead of
    /// throwing, and the last one written wins.
    /// </summary>
    public static readonly Dictionary<string, (string EnUs, string EsMx)> Resources = new()
    {
        ["Plugins.Misc.InstagramAutomation.Template.Rail.Reply"] = ("Automatic reply", "Respuesta automática"),
        ["Plugins.Misc.InstagramAutomation.Template.Rail.ReplyHint"] = ("One fixed reply every visitor gets.", "Una respuesta fija que recibe cada visitante."),
        ["Plugins.Misc.InstagramAutomation.Template.Rail.Guided"] = ("Custom conversation", "Conversación personalizada"),
        ["Plugins.Misc.InstagramAutomation.Template.Rail.GuidedHint"] = ("Pick a category or your own buttons and replies.", "Elige una categoría o tus propios botones y respuestas."),
        ["Plugins.Misc.InstagramAutomation.Template.Toolbar.LivePreview"] = ("See it live", "Mira tu conversación"),
        ["Plugins.Misc.InstagramAutomation.Template.Toolbar.Spotlight"] = ("Matches your category", "Coincide con tu categoría"),
        ["Plugins.Misc.InstagramAutomation.Template.Toolbar.AllTemplates"] = ("All conversations", "Todas las conversaciones"),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Long"] = ("This is the category you picked.", "Esta es la categoría que elegiste."),
        ["Plugins.Misc.InstagramAutomation.Template.Category.None"] = ("Skip the category step in the editor.", "Omite el paso de categoría en el editor."),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Other"] = ("Not listed - describe it and the assistant tailors this flow for this client.", "No está en la lista; descríbela y el asistente adapta los mensajes a este cliente."),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.StepTitle"] = ("Step {0}: {1}", "Paso {0}: {1}"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.Returning"] = ("Then this person ends the chat", "Entonces esta persona termina el chat"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.QuickReplies"] = ("Buttons", "Botones"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.Keywords"] = ("Comment keywords (from the conversation)", "Palabras en comentarios (desde la conversación)"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.KeywordsEmpty"] = ("Step {0}: No keyword comment trigger. Optional: the client can add a comment phrase per Step 1 button if they want; not required for template import.", "Paso {0}: no hay palabra de comentario disparadora automática. Opcional: si el cliente quiere, puede poner la palabra o frase del comentario por el botón del Paso 1; no es obligatorio para importar."),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.KeywordsLater"] = ("Plus {0} more phrases when you apply this template.", "Más {0} frases cuando apliques esta plantilla."),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.StepMessage"] = ("Reply {0}", "Respuesta {0}"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.AfterReply"] = ("After Reply {0}", "Después de la respuesta {0}"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.AfterButtons"] = ("People can tap", "Puede tocar"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.DefaultRoute"] = ("If they don't tap a button", "Si no toca ningún botón"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.EndChat"] = ("End the chat", "Terminar el chat"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.LiveAdded"] = ("Added to the store", "Añadido a la tienda"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.Builtin"] = ("Ready-made examples for every industry", "Ejemplos listos para cualquier industria"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.Custom"] = ("Saved by your store", "Guardada por tu tienda"),
        ["Plugins.Misc.InstagramAutomation.Template.Category.ProductSupport"] = ("Retail & products", "Venta de productos"),
        ["Plugins.Misc.InstagramAutomation.Template.Category.ProductSupport.Long"] = ("Stores and catalogs — orders, sizes, product links, returns, restock.", "Tiendas y catálogos — pedidos, tallas, enlaces de productos, devoluciones, reposición."),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Lead"] = ("Real estate & property", "Bienes raíces e inmuebles"),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Lead.Long"] = ("Properties, neighborhoods, buyers and renters.", "Propiedades, colonias, compradores e inquilinos."),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Booking"] = ("Food & service businesses", "Negocios de comida y servicios"),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Booking.Long"] = ("Restaurants, bakeries, salons, cleaners, gyms, tutors.", "Restaurantes, panaderías, salones, limpieza, gimnasios, clases."),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Promo"] = ("Promotions & lead magnets", "Promociones y promesas"),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Promo.Long"] = ("Flash sales, downloads, early access, webinars.", "Ofertas flash, descargas, acceso anticipado, webinars."),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Enrollment"] = ("Schools & enrollment", "Escuelas e inscripción"),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Enrollment.Long"] = ("ElviTix, daycare, tutors — ages, hours, tour or enroll.", "ElviTix, guardería, clases — edades, horario, visita o inscripción."),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Return"] = ("Choose menu adjustments", "Ajustes de menú"),
        ["Plugins.Misc.InstagramAutomation.Template.Category.Return.Long"] = ("Same comment, start fresh, handoff… available anytime in the bot.", "Mismo comentario, empezar de cero, pasar a un agente… disponibles en cualquier momento."),
        [TemplateCategoryCatalog.PlatformLearnTemplateNameResource] = ("Help with your DorbeDor bot", "Ayuda con tu bot de DorbeDor"),
        ["Plugins.Misc.InstagramAutomation.Template.Detail.PlatformLearnNotReplyMode"] = ("This is the other template type. The platform-help template is always defensive mode.", "Es el otro tipo de plantilla. La plantilla de ayuda con el bot es siempre modo defensivo.")
    };
}

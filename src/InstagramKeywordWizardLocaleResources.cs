/*
 * Holds the English and Spanish texts of the guided keyword wizard: its three step titles and
 * navigation buttons, the response mode chooser with a use-for line and a result line for each
 * mode, the mode change notice, and sample content for the preview. The dictionary is built once,
 * when the static property initializer runs, and is exposed only for lookup by resource key. Only
 * Step3.WithMode carries a format slot; every other value here is plain text.
 */
using System.Collections.Generic;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// English and Spanish strings for the guided keyword wizard.
/// </summary>
public static class InstagramKeywordWizardLocaleResources
{
    /// <summary>
    /// Resource key mapped to its English and Spanish text.
    /// </summary>
    public static IReadOnlyDictionary<string, (string En, string Es)> Resources { get; } =
        new Dictionary<string, (string En, string Es)>
        {
            // Step3.WithMode fills {0} through string.Format, so a mode label of "DM" gives
            // "Response: DM" in English and "Respuesta: DM" in Spanish, and both languages must
            // keep the single {0} slot. The PublicOnly, PublicAndDm and GuidedFlow suffixes each
            // appear once under UseFor and once under Result, so adding a mode means adding both
            // keys in both languages. The Sample values are fixed example text for the preview,
            // translated for each language rather than copied.
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Step1"] = ("Trigger", "Disparador"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Step2"] = ("Response mode", "Modo de respuesta"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Step3"] = ("Response", "Respuesta"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Step3.WithMode"] = ("Response: {0}", "Respuesta: {0}"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Back"] = ("Back", "Atrás"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Continue"] = ("Continue", "Continuar"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.GoToResponse"] = ("Set up the response", "Configurar la respuesta"),

            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Mode.Title"] = ("How should it respond?", "¿Cómo responde?"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Mode.Subtitle"] = ("Choose what your follower gets. The example on the right shows the result; you can change the mode at any time.", "Elige qué recibe tu seguidor. El ejemplo de la derecha muestra el resultado; puedes cambiar de modo cuando quieras."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Preview.Example"] = ("This is what your follower will see", "Así lo verá tu seguidor"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.UseFor.Label"] = ("Use it for:", "Úsalo para:"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Result.Label"] = ("Result:", "Resultado:"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.UseFor.PublicOnly"] = ("thanking, confirming or answering short questions right in the comments.", "agradecer, confirmar o resolver dudas cortas ahí mismo en los comentarios."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Result.PublicOnly"] = ("your follower gets a public reply under their comment.", "tu seguidor recibe una respuesta pública debajo de su comentario."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.UseFor.PublicAndDm"] = ("sending a link, catalog, price list or coupon in private.", "enviar un enlace, catálogo, lista de precios o cupón en privado."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Result.PublicAndDm"] = ("your follower gets a public reply plus a DM with your message and your link.", "tu seguidor recibe una respuesta pública más un DM con tu mensaje y tu enlace."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.UseFor.GuidedFlow"] = ("qualifying prospects, taking orders or guiding a purchase step by step.", "calificar prospectos, levantar pedidos o guiar una compra paso a paso."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Result.GuidedFlow"] = ("your follower gets a DM conversation with buttons that you design message by message.", "tu seguidor recibe una conversación por DM con botones que tú diseñas mensaje a mensaje."),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.ModeChangeNotice"] = ("You changed the response mode. When you save, only the content of the selected mode is kept.", "Cambiaste el modo de respuesta. Al guardar se conservará solo el contenido del modo elegido."),

            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Sample.Comment"] = ("price", "precio"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Sample.Reply"] = ("Thanks for your comment!", "¡Gracias por tu comentario!"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Sample.Dm"] = ("Hi! Here is the info you asked for:", "¡Hola! Aquí está la información que pediste:"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Sample.Link"] = ("https://your-store.com/offer", "https://tu-tienda.com/oferta"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Sample.FlowDm"] = ("Hi! Thanks for your interest. What would you like to see?", "¡Hola! Gracias por tu interés. ¿Qué te gustaría ver?"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Sample.FlowButton1"] = ("See prices", "Ver precios"),
            ["Plugins.Misc.InstagramAutomation.Keyword.Wizard.Sample.FlowButton2"] = ("Talk to an advisor", "Hablar con un asesor")
        };
}

using System;
using System.Collections.Generic;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// Represents constants of the Instagram automation plugin.
/// </summary>
public static class InstagramAutomationDefaults
{
    /// <summary>Public webhook rate limit policy name.</summary>
    public const string WebhookRateLimitPolicyName = "instagram-automation-webhook";

    /// <summary>
    /// Plugin system name.
    /// </summary>
    public static string SystemName => "Misc.InstagramAutomation";

    /// <summary>
    /// Locale resource prefix.
    /// </summary>
    public static string LocalePrefix => "Plugins.Misc.InstagramAutomation";

    /// <summary>
    /// Permission action prefix.
    /// </summary>
    public static string PermissionLocalePrefix => "Security.Permission.Misc.InstagramAutomation";

    /// <summary>
    /// Graph API version used for HTTP calls.
    /// </summary>
    public static string GraphApiVersion => "v21.0";

    /// <summary>
    /// Schedule task name unique to this plugin.
    /// </summary>
    public static string AutomationTaskName => "Instagram automation task (Contoso Labs)";

    /// <summary>
    /// Schedule task type.
    /// </summary>
    public static string AutomationTaskType => "Nop.Plugin.Misc.InstagramAutomation.Services.ScheduleTasks.InstagramAutomationTask";

    /// <summary>
    /// Default schedule task period in seconds.
    /// </summary>
    public static int AutomationTaskPeriodSeconds => 60;

    /// <summary>
    /// Runner lock key name.
    /// </summary>
    public static string AutomationTaskLockKey => "LS_IG_TASK_LOCK";

    /// <summary>
    /// English name of the disabled example welcome template.
    /// </summary>
    public static string ExampleWelcomeTemplateNameEn => "Welcome & business hours (example)";

    /// <summary>
    /// English name of the disabled example product template.
    /// </summary>
    public static string ExampleProductTemplateNameEn => "Product delivery (example)";

    /// <summary>
    /// Spanish name of the disabled example welcome template.
    /// </summary>
    public static string ExampleWelcomeTemplateNameEs => "Bienvenida y horarios (ejemplo)";

    /// <summary>
    /// Spanish name of the disabled example product template.
    /// </summary>
    public static string ExampleProductTemplateNameEs => "Entrega de producto (ejemplo)";

    /// <summary>
    /// Example Terms &amp; conditions URL used by the catalog template.
    /// </summary>
    public static string ExampleTermsUrl => "https://www.example.com/terms";

    /// <summary>
    /// Example product review URL used by the catalog template.
    /// </summary>
    public static string ExampleProductUrl => "https://www.example.com/product";

    /// <summary>
    /// English name of the disabled example lead magnet template.
    /// </summary>
    public static string ExampleLeadMagnetTemplateNameEn => "Lead magnet delivery (example)";

    /// <summary>
    /// Spanish name of the disabled example lead magnet template.
    /// </summary>
    public static string ExampleLeadMagnetTemplateNameEs => "Entrega de lead magnet (ejemplo)";

    /// <summary>
    /// English name of the disabled example discount coupon template.
    /// </summary>
    public static string ExampleDiscountTemplateNameEn => "Discount coupon (example)";

    /// <summary>
    /// Spanish name of the disabled example discount coupon template.
    /// </summary>
    public static string ExampleDiscountTemplateNameEs => "Cupón de descuento (ejemplo)";

    /// <summary>
    /// English name of the disabled example FAQ template.
    /// </summary>
    public static string ExampleFaqTemplateNameEn => "Quick FAQ (example)";

    /// <summary>
    /// Spanish name of the disabled example FAQ template.
    /// </summary>
    public static string ExampleFaqTemplateNameEs => "Preguntas frecuentes (ejemplo)";

    /// <summary>
    /// English name of the disabled example event registration template.
    /// </summary>
    public static string ExampleEventTemplateNameEn => "Event registration (example)";

    /// <summary>
    /// Spanish name of the disabled example event registration template.
    /// </summary>
    public static string ExampleEventTemplateNameEs => "Registro a evento (ejemplo)";

    /// <summary>
    /// English name of the disabled example lead capture template.
    /// </summary>
    public static string ExampleLeadCaptureTemplateNameEn => "Capture a prospect & ask for contact (example)";

    /// <summary>
    /// Spanish name of the disabled example lead capture template.
    /// </summary>
    public static string ExampleLeadCaptureTemplateNameEs => "Captar prospecto y pedir contacto (ejemplo)";

    /// <summary>
    /// English name of the disabled example close-the-sale template.
    /// </summary>
    public static string ExampleCloseSaleTemplateNameEn => "Close the sale: answer \"price\" with your checkout link (example)";

    /// <summary>
    /// Spanish name of the disabled example close-the-sale template.
    /// </summary>
    public static string ExampleCloseSaleTemplateNameEs => "Cerrar venta: responder \"precio\" con tu link de compra (ejemplo)";

    /// <summary>
    /// English name of the disabled example urgency-promo template.
    /// </summary>
    public static string ExampleUrgencyPromoTemplateNameEn => "Urgency promo: limited discount code (example)";

    /// <summary>
    /// Spanish name of the disabled example urgency-promo template.
    /// </summary>
    public static string ExampleUrgencyPromoTemplateNameEs => "Promo con urgencia: código limitado (ejemplo)";

    /// <summary>
    /// Example checkout URL used by the close-the-sale template.
    /// </summary>
    public static string ExampleCheckoutUrl => "https://www.example.com/checkout";

    /// <summary>
    /// Example guide URL used by the lead magnet template.
    /// </summary>
    public static string ExampleGuideUrl => "https://www.example.com/guide";

    /// <summary>
    /// Example coupon-claim URL used by the discount coupon template.
    /// </summary>
    public static string ExampleCouponUrl => "https://www.example.com/coupon";

    /// <summary>
    /// Example FAQ page URL used by the quick FAQ template.
    /// </summary>
    public static string ExampleFaqUrl => "https://www.example.com/faq";

    /// <summary>
    /// Example event page URL used by the event registration template.
    /// </summary>
    public static string ExampleEventUrl => "https://www.example.com/event";

    /// <summary>
    /// Maximum number of random sender variants per template.
    /// </summary>
    public static int MaxTriggerVariants => 15;

    /// <summary>
    /// Admin configuration route name.
    /// </summary>
    public static string ConfigurationRouteName => "Nop.Plugin.Misc.InstagramAutomation.Configure";

    /// <summary>
    /// Meta webhook route name.
    /// </summary>
    public static string WebhookRouteName => "Nop.Plugin.Misc.InstagramAutomation.Webhook";

    /// <summary>
    /// Telegram webhook route name.
    /// </summary>
    public static string TelegramWebhookRouteName => "Nop.Plugin.Misc.InstagramAutomation.TelegramWebhook";

    /// <summary>
    /// Public path of the Telegram webhook.
    /// </summary>
    public static string TelegramWebhookPath => "instagram/telegram/webhook";

    /// <summary>Fixed-window permits per webhook source per minute.</summary>
    public static int WebhookRateLimitPermitPerMinute => 120;

    /// <summary>
    /// Comment-to-DM subscribed fields for Instagram messaging.
    /// </summary>
    public static string InstagramSubscribedFields => "comments,messages,messaging_postbacks";

    /// <summary>
    /// Comment-to-DM subscribed fields for a Facebook Page.
    /// </summary>
    public static string FacebookSubscribedFields => "feed,messages,messaging_postbacks";

    /// <summary>
    /// Named HttpClient for outbound Meta Graph API.
    /// </summary>
    public static string MetaGraphHttpClientName => "InstagramAutomationMetaGraph";

    /// <summary>
    /// Named HttpClient for outbound Telegram Bot API.
    /// </summary>
    public static string TelegramHttpClientName => "InstagramAutomationTelegram";

    /// <summary>
    /// System name of the root admin menu shown in the left navigation.
    /// </summary>
    public static string MenuRootSystemName => "Nop.Plugin.Misc.InstagramAutomation.Menu.Root";

    /// <summary>
    /// English locale display names of every plugin-shipped example/seed trigger
    /// template.
    /// </summary>
    public static IReadOnlySet<string> SeededTemplateNamesEnglish { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ExampleWelcomeTemplateNameEn,
        ExampleProductTemplateNameEn,
        ExampleLeadMagnetTemplateNameEn,
        ExampleDiscountTemplateNameEn,
        ExampleFaqTemplateNameEn,
        ExampleEventTemplateNameEn,
        ExampleLeadCaptureTemplateNameEn,
        ExampleCloseSaleTemplateNameEn,
        ExampleUrgencyPromoTemplateNameEn
    };

    /// <summary>
    /// Spanish locale display names of every plugin-shipped example/seed trigger
    /// template — the Spanish counterpart of <see cref="SeededTemplateNamesEnglish"/>.
    /// </summary>
    public static IReadOnlySet<string> SeededTemplateNamesSpanish { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ExampleWelcomeTemplateNameEs,
        ExampleProductTemplateNameEs,
        ExampleLeadMagnetTemplateNameEs,
        ExampleDiscountTemplateNameEs,
        ExampleFaqTemplateNameEs,
        ExampleEventTemplateNameEs,
        ExampleLeadCaptureTemplateNameEs,
        ExampleCloseSaleTemplateNameEs,
        ExampleUrgencyPromoTemplateNameEs
    };
}

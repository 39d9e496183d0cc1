/*
 * Supplies the plugin's admin configuration URL. It also reduces the plugin's scheduled tasks to a
 * single record and seeds a set of example flow templates in English and Spanish pairs.
 * EnsureAutomationScheduleTaskAsync reads every task, hidden ones included, and then inserts,
 * retypes or deletes tasks until one owned task remains. EnsureExampleFlowTemplatesAsync gets each
 * example FlowDefinition from a static Build...ExampleFlow helper and serializes it with the flow
 * parser. It stores it as a shared, active template unless a template with the same name already
 * exists. Each builder here returns a new linear chain of steps starting at s1, and its Spanish
 * and English variants share step keys and payloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Data;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// InstagramAutomation plugin
/// </summary>
public partial class InstagramAutomationPlugin : BasePlugin, IMiscPlugin
{
    #region Methods

    /// <summary>
    /// Gets the configuration page URL
    /// </summary>
    /// <returns>URL to the plugin's configuration page</returns>
    public override string GetConfigurationPageUrl()
    {
        // Relies on GetStoreLocation returning a URL that already ends in a slash, as
        // nopCommerce's web helper does, so the admin path is appended directly to form the
        // absolute URL of the plugin's Configure action.
        return $"{_webHelper.GetStoreLocation()}Admin/InstagramAutomation/Configure";
    }

    /// <summary>
    /// Ensures exactly one owned scheduled task exists and carries the current task type;
    /// duplicate owned tasks are deleted.
    /// </summary>
    private async Task EnsureAutomationScheduleTaskAsync()
    {
        // showHidden: true is needed because the task is created disabled. Without it, a disabled
        // owned task would be missed and another one inserted on every run.
        var tasks = await _scheduleTaskService.GetAllTasksAsync(showHidden: true);
        // A task counts as owned if either its name or its type matches, using ordinal,
        // case-sensitive comparison. Matching on either field means a task whose type string has
        // gone stale is still recognised by its name and repaired below, instead of being left
        // next to a new one.
        var ownedTasks = tasks
            .Where(task => string.Equals(task.Name, InstagramAutomationDefaults.AutomationTaskName, StringComparison.Ordinal) ||
                           string.Equals(task.Type, InstagramAutomationDefaults.AutomationTaskType, StringComparison.Ordinal))
            .ToList();

        // With no owned task at all there is nothing to reconcile, so one is created and the
        // method stops.
        if (ownedTasks.Count == 0)
        {
            // The new task starts disabled with StopOnError off, so it does not run until it is
            // enabled. Its interval comes from AutomationTaskPeriodSeconds.
            await _scheduleTaskService.InsertTaskAsync(new ScheduleTask
            {
                Enabled = false,
                StopOnError = false,
                LastEnabledUtc = DateTime.UtcNow,
                Name = InstagramAutomationDefaults.AutomationTaskName,
                Type = InstagramAutomationDefaults.AutomationTaskType,
                Seconds = InstagramAutomationDefaults.AutomationTaskPeriodSeconds
            });

            return;
        }

        // Prefers a task whose type already matches; otherwise it falls back to the first owned
        // task, which can then only be a name-only match. Example: task A (name match, old type)
        // and task B (type match) give keepTask = B, and A is deleted below. With A alone, A is
        // kept and retyped.
        var keepTask = ownedTasks.FirstOrDefault(task => string.Equals(
                task.Type,
                InstagramAutomationDefaults.AutomationTaskType,
                StringComparison.Ordinal)) ?? ownedTasks[0];

        // Writes only when the type actually differs, so a task that is already correct causes no
        // update.
        if (!string.Equals(keepTask.Type, InstagramAutomationDefaults.AutomationTaskType, StringComparison.Ordinal))
        {
            keepTask.Type = InstagramAutomationDefaults.AutomationTaskType;
            await _scheduleTaskService.UpdateTaskAsync(keepTask);
        }

        // Deletes every other owned task, comparing by Id so the kept task itself is never
        // removed. A second run after success finds a single owned task and changes nothing.
        foreach (var duplicateTask in ownedTasks.Where(task => task.Id != keepTask.Id))
            await _scheduleTaskService.DeleteTaskAsync(duplicateTask);
    }

    /// <summary>
    /// Seeds editable, ready-to-use flow templates in English and Spanish.
    /// Templates that already exist are not replaced; only their response mode and
    /// business category are refreshed when they differ.
    /// </summary>
    private async Task EnsureExampleFlowTemplatesAsync()
    {
        // Each tuple holds, in order: the name (used as the identity key when reseeding), the
        // description, the flow, the response mode id and the business category id. The templates
        // named Close Sale and Urgency Promo are single messages (a public reply plus one DM), and all
        // the others are guided conversations.
        var examples = new (string Name, string Description, FlowDefinition Flow, int ResponseModeId, int BusinessCategoryId)[]
        {
            (InstagramAutomationDefaults.ExampleWelcomeTemplateNameEn, "Editable example: greets the visitor, shares the business hours and delivers the terms and conditions. Replace the placeholder example.com URL with your own. Suggested trigger word: \"Hi\".", BuildWelcomeExampleFlow(spanish: false), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.None),
            (InstagramAutomationDefaults.ExampleProductTemplateNameEn, "Editable example: hooks the visitor, invites them to follow the account and delivers the product information. Replace the placeholder example.com URL with your own. Suggested trigger word: \"Product\".", BuildProductDeliveryExampleFlow(spanish: false), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Sales),
            (InstagramAutomationDefaults.ExampleWelcomeTemplateNameEs, "Ejemplo editable: saluda, comparte los horarios de atención y entrega los términos y condiciones. Reemplaza la URL de ejemplo (example.com) por la de tu sitio. Palabra disparadora sugerida: \"Hola\".", BuildWelcomeExampleFlow(spanish: true), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.None),
            (InstagramAutomationDefaults.ExampleProductTemplateNameEs, "Ejemplo editable: engancha al cliente, invita a seguir la cuenta y entrega la información del producto. Reemplaza la URL de ejemplo (example.com) por la de tu sitio. Palabra disparadora sugerida: \"Producto\".", BuildProductDeliveryExampleFlow(spanish: true), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Sales),
            (InstagramAutomationDefaults.ExampleLeadMagnetTemplateNameEn, "Editable example: delivers a free resource (guide, checklist, ebook) in exchange for a comment. Replace the placeholder example.com URL with your own. Suggested trigger word: \"Guide\".", BuildLeadMagnetExampleFlow(spanish: false), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Leads),
            (InstagramAutomationDefaults.ExampleLeadMagnetTemplateNameEs, "Ejemplo editable: entrega un recurso gratis (guía, checklist, ebook) a cambio de un comentario. Reemplaza la URL de ejemplo (example.com) por la de tu sitio. Palabra disparadora sugerida: \"Guía\".", BuildLeadMagnetExampleFlow(spanish: true), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Leads),
            (InstagramAutomationDefaults.ExampleDiscountTemplateNameEn, "Editable example: sends a discount code and a link to redeem it. Replace the placeholder code and example.com URL with your own. Suggested trigger word: \"Promo\".", BuildDiscountExampleFlow(spanish: false), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Promos),
            (InstagramAutomationDefaults.ExampleDiscountTemplateNameEs, "Ejemplo editable: envía un código de descuento y un enlace para canjearlo. Reemplaza el código y la URL de ejemplo (example.com) por los tuyos. Palabra disparadora sugerida: \"Promo\".", BuildDiscountExampleFlow(spanish: true), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Promos),
            (InstagramAutomationDefaults.ExampleFaqTemplateNameEn, "Editable example: answers a frequent question and points to the full FAQ. Replace the placeholder example.com URL with your own. Suggested trigger word: \"Info\".", BuildFaqExampleFlow(spanish: false), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Faq),
            (InstagramAutomationDefaults.ExampleFaqTemplateNameEs, "Ejemplo editable: responde una duda frecuente y enlaza a las preguntas frecuentes completas. Reemplaza la URL de ejemplo (example.com) por la tuya. Palabra disparadora sugerida: \"Info\".", BuildFaqExampleFlow(spanish: true), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Faq),
            (InstagramAutomationDefaults.ExampleEventTemplateNameEn, "Editable example: invites the visitor to an event and shares the registration link. Replace the placeholder example.com URL with your own. Suggested trigger word: \"Event\".", BuildEventExampleFlow(spanish: false), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Events),
            (InstagramAutomationDefaults.ExampleEventTemplateNameEs, "Ejemplo editable: invita al visitante a un evento y comparte el enlace de registro. Reemplaza la URL de ejemplo (example.com) por la tuya. Palabra disparadora sugerida: \"Evento\".", BuildEventExampleFlow(spanish: true), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Events),
            (InstagramAutomationDefaults.ExampleLeadCaptureTemplateNameEn, "Editable example: pitches your offer, asks the prospect for their email or WhatsApp and thanks them with a resource. Replace the placeholder example.com URL with your own. Suggested trigger word: \"Info\".", BuildLeadCaptureExampleFlow(spanish: false), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Leads),
            (InstagramAutomationDefaults.ExampleLeadCaptureTemplateNameEs, "Ejemplo editable: presenta tu oferta, pide al prospecto su correo o WhatsApp y agradece con un recurso. Reemplaza la URL de ejemplo (example.com) por la tuya. Palabra disparadora sugerida: \"Info\".", BuildLeadCaptureExampleFlow(spanish: true), (int)ResponseMode.GuidedFlow, (int)TemplateBusinessCategory.Leads),
            (InstagramAutomationDefaults.ExampleCloseSaleTemplateNameEn, "Editable example: a single DM that answers a \"price\" comment and takes the buyer straight to your checkout. Replace the placeholder example.com URL with your product or checkout page. Suggested trigger word: \"Price\".", BuildCloseSaleExampleFlow(spanish: false), (int)ResponseMode.PublicAndDm, (int)TemplateBusinessCategory.Sales),
            (InstagramAutomationDefaults.ExampleCloseSaleTemplateNameEs, "Ejemplo editable: un solo DM que responde a un comentario de \"precio\" y lleva al comprador directo a tu página de compra. Reemplaza la URL de ejemplo (example.com) por tu producto o checkout. Palabra disparadora sugerida: \"Precio\".", BuildCloseSaleExampleFlow(spanish: true), (int)ResponseMode.PublicAndDm, (int)TemplateBusinessCategory.Sales),
            (InstagramAutomationDefaults.ExampleUrgencyPromoTemplateNameEn, "Editable example: a single DM with a limited discount code and a redeem link, written with urgency. Replace the placeholder code and example.com URL with your own. Suggested trigger word: \"Promo\".", BuildUrgencyPromoExampleFlow(spanish: false), (int)ResponseMode.PublicAndDm, (int)TemplateBusinessCategory.Promos),
            (InstagramAutomationDefaults.ExampleUrgencyPromoTemplateNameEs, "Ejemplo editable: un solo DM con un código de descuento limitado y el enlace para canjearlo, redactado con urgencia. Reemplaza el código y la URL de ejemplo (example.com) por los tuyos. Palabra disparadora sugerida: \"Promo\".", BuildUrgencyPromoExampleFlow(spanish: true), (int)ResponseMode.PublicAndDm, (int)TemplateBusinessCategory.Promos),
        };

        // Each example is handled on its own: an existing template is at most refreshed, and a
        // missing one is created. Once every name exists, repeated runs insert nothing.
        foreach (var example in examples)
        {
            // The search is by name, but the exact equality check below keeps only a template
            // whose name matches exactly. This matters if the search returns partial matches. The
            // zero store lets shared templates be found as well as store-specific ones, active or not.
            var existing = (await _flowTemplateService.SearchTemplatesAsync(0, example.Name, pageIndex: 0, pageSize: int.MaxValue))
                .FirstOrDefault(template => template.Name == example.Name);

            // A template with this exact name exists and may have been edited since it was seeded.
            // Its name, description, flow JSON and active flag are left as they are.
            if (existing is not null)
            {
                // Only the response mode and business category are compared and overwritten, so
                // these two values follow the examples array while edited content is kept.
                // UpdatedOnUtc changes only when one of them differs.
                if (existing.ResponseModeId != example.ResponseModeId || existing.BusinessCategoryId != example.BusinessCategoryId)
                {
                    existing.ResponseModeId = example.ResponseModeId;
                    existing.BusinessCategoryId = example.BusinessCategoryId;
                    existing.UpdatedOnUtc = DateTime.UtcNow;
                    await _flowTemplateService.UpdateTemplateAsync(existing);
                }

                // Moves to the next example without serializing or touching the flow.
                continue;
            }

            // Reached only when no template has this exact name, which includes a seeded template
            // that has since been renamed. A new copy is then inserted under the original name.
            // The flow is serialized through the plugin's parser and stored as FlowJson.
            var flowJson = _flowDefinitionParser.Serialize(example.Flow);
            // An empty or whitespace result skips only this example, and the rest still run. Since
            // nothing is stored, the next run tries this example again.
            if (string.IsNullOrWhiteSpace(flowJson))
                continue;

            // Uses one timestamp for both fields, so a newly seeded template has equal created and
            // updated times.
            var now = DateTime.UtcNow;
            // StoreId 0 makes the template shared instead of tied to one store, which matches the
            // store 0 used in the search above. The template is inserted as active.
            await _flowTemplateService.InsertTemplateAsync(new InstagramFlowTemplate
            {
                Name = example.Name,
                Description = example.Description,
                FlowJson = flowJson,
                ResponseModeId = example.ResponseModeId,
                BusinessCategoryId = example.BusinessCategoryId,
                Active = true,
                StoreId = 0,
                CreatedOnUtc = now,
                UpdatedOnUtc = now
            });
        }
    }

    /// <summary>
    /// Example welcome / customer-service flow.
    /// </summary>
    private static FlowDefinition BuildWelcomeExampleFlow(bool spanish)
    {
        // Read once and used by the final step of both language branches, so the terms link comes
        // from a single default.
        var termsUrl = InstagramAutomationDefaults.ExampleTermsUrl;

        // Both branches build the same structure: four steps, s1 to s4, with identical keys and
        // payloads. Only the labels and texts differ.
        if (spanish)
        {
            // A new instance is built on each call, so a caller can change it without affecting
            // later calls.
            return new FlowDefinition
            {
                StartStepKey = "s1",
                Steps = new List<FlowStep>
                {
                    new()
                    {
                        // Each step before the last has one quick reply whose NextStepKey moves
                        // the conversation forward, from s1 to s2 to s3 to s4. s4 has no quick
                        // replies, carries the terms URL as ResourceUrl and is marked IsTerminal,
                        // which ends the flow.
                        Key = "s1",
                        Text = "¡Hola! 👋 Gracias por escribirnos. Soy el asistente de la tienda y con gusto te ayudo. ¿Te cuento un poco sobre nosotros?",
                        QuickReplies = new List<FlowQuickReply>
                        {
                            new() { Label = "Sí, cuéntame", Payload = "WELCOME_YES", NextStepKey = "s2" }
                        }
                    },
                    new()
                    {
                        Key = "s2",
                        Text = "¡Genial! 😊 Somos un equipo apasionado por ofrecerte productos y atención de primera. Si quieres, te comparto nuestros horarios de atención para que sepas cuándo estamos disponibles.",
                        QuickReplies = new List<FlowQuickReply>
                        {
                            new() { Label = "Horarios de atención", Payload = "WELCOME_HOURS", NextStepKey = "s3" }
                        }
                    },
                    new()
                    {
                        Key = "s3",
                        Text = "Nuestro horario de atención es:\n🕘 Lunes a viernes: 9:00 a 18:00\n🕘 Sábados: 9:00 a 14:00\n\n¿Te comparto también nuestros términos y condiciones?",
                        QuickReplies = new List<FlowQuickReply>
                        {
                            new() { Label = "Ver términos y condiciones", Payload = "WELCOME_TERMS", NextStepKey = "s4" }
                        }
                    },
                    new()
                    {
                        Key = "s4",
                        Text = "¡Perfecto! 🙌 Aquí tienes nuestros términos y condiciones. Si tienes cualquier duda, escríbenos cuando quieras. ¡Que tengas un excelente día! 💜",
                        ResourceUrl = termsUrl,
                        IsTerminal = true
                    }
                }
            };
        }

        // English variant, used when spanish is false. StartStepKey must name one of the step keys
        // defined below, here s1.
        return new FlowDefinition
        {
            StartStepKey = "s1",
            Steps = new List<FlowStep>
            {
                new()
                {
                    // The payloads WELCOME_YES, WELCOME_HOURS and WELCOME_TERMS match the Spanish
                    // branch, so a reply's payload does not depend on the template's language.
                    Key = "s1",
                    Text = "Hi there! 👋 Thanks for reaching out. I'm the store assistant and I'm happy to help. Would you like to know a bit about us?",
                    QuickReplies = new List<FlowQuickReply>
                    {
                        new() { Label = "Yes, tell me", Payload = "WELCOME_YES", NextStepKey = "s2" }
                    }
                },
                new()
                {
                    Key = "s2",
                    Text = "Awesome! 😊 We're a team passionate about great products and first-class service. If you'd like, I can share our business hours so you know when we're available.",
                    QuickReplies = new List<FlowQuickReply>
                    {
                        new() { Label = "Business hours", Payload = "WELCOME_HOURS", NextStepKey = "s3" }
                    }
                },
                new()
                {
                    Key = "s3",
                    Text = "Our business hours are:\n🕘 Monday to Friday: 9:00 AM to 6:00 PM\n🕘 Saturday: 9:00 AM to 2:00 PM\n\nWould you also like to see our terms and conditions?",
                    QuickReplies = new List<FlowQuickReply>
                    {
                        new() { Label = "View terms & conditions", Payload = "WELCOME_TERMS", NextStepKey = "s4" }
                    }
                },
                new()
                {
                    Key = "s4",
                    Text = "Perfect! 🙌 Here are our terms and conditions. If you have any questions, write to us anytime. Have a great day! 💜",
                    ResourceUrl = termsUrl,
                    IsTerminal = true
                }
            }
        };
    }

    /// <summary>
    /// Example product-delivery flow.
    /// </summary>
    private static FlowDefinition BuildProductDeliveryExampleFlow(bool spanish)
    {
        // The product link for the final step, shared by both variants.
        var productUrl = InstagramAutomationDefaults.ExampleProductUrl;

        // Three steps in either language: s1 offers the details, s2 asks the visitor to follow the
        // account, and s3 delivers the product URL and ends the flow.
        if (spanish)
        {
            return new FlowDefinition
            {
                StartStepKey = "s1",
                Steps = new List<FlowStep>
                {
                    new()
                    {
                        // The PRODUCT_FOLLOWED reply on s2 only advances to s3; nothing in this
                        // definition checks whether the visitor actually followed the account.
                        Key = "s1",
                        Text = "¡Hola! 🙌 Vi que te interesó nuestro producto. ¿Te paso la información para que lo conozcas a detalle?",
                        QuickReplies = new List<FlowQuickReply>
                        {
                            new() { Label = "Sí, quiero", Payload = "PRODUCT_YES", NextStepKey = "s2" }
                        }
                    },
                    new()
                    {
                        Key = "s2",
                        Text = "¡Va! 🤩 Oye, antes de pasártela: si nos sigues nos ayudas muchísimo a seguir creando contenido y ofertas para ti ❤️ Cuando lo hagas, avísame.",
                        QuickReplies = new List<FlowQuickReply>
                        {
                            new() { Label = "Ya te seguí", Payload = "PRODUCT_FOLLOWED", NextStepKey = "s3" }
                        }
                    },
                    new()
                    {
                        Key = "s3",
                        Text = "¡Mil gracias por el apoyo! 🙏 Aquí tienes toda la información del producto 👇 Cualquier duda, aquí estoy para ayudarte. 💜",
                        ResourceUrl = productUrl,
                        IsTerminal = true
                    }
                }
            };
        }

        // English variant with the same keys, payloads and ResourceUrl as the Spanish one.
        return new FlowDefinition
        {
            StartStepKey = "s1",
            Steps = new List<FlowStep>
            {
                new()
                {
                    // Label and text are the only values that differ from the Spanish s1. The
                    // PRODUCT_YES payload and the link to s2 stay the same.
                    Key = "s1",
                    Text = "Hi! 🙌 I saw you're interested in our product. Want me to send you the details so you can check it out?",
                    QuickReplies = new List<FlowQuickReply>
                    {
                        new() { Label = "Yes, please", Payload = "PRODUCT_YES", NextStepKey = "s2" }
                    }
                },
                new()
                {
                    Key = "s2",
                    Text = "Great! 🤩 One quick thing before I send it: following us really helps us keep creating content and offers for you ❤️ Let me know once you do.",
                    QuickReplies = new List<FlowQuickReply>
                    {
                        new() { Label = "I followed you", Payload = "PRODUCT_FOLLOWED", NextStepKey = "s3" }
                    }
                },
                new()
                {
                    Key = "s3",
                    Text = "Thank you so much for the support! 🙏 Here's all the product information 👇 If you have any questions, I'm here to help. 💜",
                    ResourceUrl = productUrl,
                    IsTerminal = true
                }
            }
        };
    }

    /// <summary>
    /// Example lead-magnet flow: deliver a valuable free resource in exchange for engagement.
    /// </summary>
    private static FlowDefinition BuildLeadMagnetExampleFlow(bool spanish)
    {
        // The guide link used by the closing step of both variants.
        var guideUrl = InstagramAutomationDefaults.ExampleGuideUrl;

        // Two-step flow: the single LEAD_YES reply on s1 leads straight to the terminal s2, which
        // delivers the guide.
        if (spanish)
        {
            return new FlowDefinition
            {
                StartStepKey = "s1",
                Steps = new List<FlowStep>
                {
                    new()
                    {
                        // s1 has no ResourceUrl, so the guide link is sent only after the visitor
                        // picks the quick reply.
                        Key = "s1",
                        Text = "¡Hola! 👋 Vi tu comentario. Preparé una guía gratis que te va a encantar. ¿Te la envío?",
                        QuickReplies = new List<FlowQuickReply>
                        {
                            new() { Label = "¡Sí, la quiero!", Payload = "LEAD_YES", NextStepKey = "s2" }
                        }
                    },
                    new()
                    {
                        Key = "s2",
                        Text = "¡Perfecto! 🎁 Aquí tienes tu guía gratis 👇 Espero que te sea muy útil. Si tienes dudas, escríbeme cuando quieras. 💜",
                        ResourceUrl = guideUrl,
                        IsTerminal = true
                    }
                }
            };
        }

        // English counterpart. The keys s1 and s2 and the LEAD_YES payload are unchanged.
        return new FlowDefinition
        {
            StartStepKey = "s1",
            Steps = new List<FlowStep>
            {
                new()
                {
                    Key = "s1",
                    Text = "Hi! 👋 I saw your comment. I put together a free guide you'll love. Want me to send it over?",
                    QuickReplies = new List<FlowQuickReply>
                    {
                        new() { Label = "Yes, I want it!", Payload = "LEAD_YES", NextStepKey = "s2" }
                    }
                },
                new()
                {
                    Key = "s2",
                    Text = "Perfect! 🎁 Here's your free guide 👇 I hope you find it useful. If you have any questions, write to me anytime. 💜",
                    ResourceUrl = guideUrl,
                    IsTerminal = true
                }
            }
        };
    }

    /// <summary>
    /// Example discount / coupon flow: creates urgency by sharing a redeemable code.
    /// </summary>
    private static FlowDefinition BuildDiscountExampleFlow(bool spanish)
    {
        // The redeem link shared by the final step of both variants.
        var couponUrl = InstagramAutomationDefaults.ExampleCouponUrl;

        // Two steps again. The coupon code is written inside the s2 text itself (BIENVENIDA10 in
        // Spanish, WELCOME10 in English), so changing the code means editing that text. The redeem
        // link comes from ResourceUrl.
        if (spanish)
        {
            return new FlowDefinition
            {
                StartStepKey = "s1",
                Steps = new List<FlowStep>
                {
                    new()
                    {
                        // PROMO_YES is the only way forward from s1 and leads directly to the
                        // terminal s2.
                        Key = "s1",
                        Text = "¡Hola! 🎉 Tenemos una promo especial para ti. ¿Te comparto tu código de descuento?",
                        QuickReplies = new List<FlowQuickReply>
                        {
                            new() { Label = "¡Sí, quiero mi descuento!", Payload = "PROMO_YES", NextStepKey = "s2" }
                        }
                    },
                    new()
                    {
                        Key = "s2",
                        Text = "¡Aquí está! 🏷️ Usa el código BIENVENIDA10 para obtener 10% de descuento. Canjéalo aquí 👇 ¡Aprovéchalo, es por tiempo limitado! 💜",
                        ResourceUrl = couponUrl,
                        IsTerminal = true
                    }
                }
            };
        }

        // English variant with the same keys and payload. Only the texts and the code in them
        // differ.
        return new FlowDefinition
        {
            StartStepKey = "s1",
            Steps = new List<FlowStep>
            {
                new()
                {
                    Key = "s1",
                    Text = "Hi! 🎉 We have a special promo for you. Want me to share your discount code?",
                    QuickReplies = new List<FlowQuickReply>
                    {
                        new() { Label = "Yes, I want my discount!", Payload = "PROMO_YES", NextStepKey = "s2" }
                    }
                },
                new()
                {
                    Key = "s2",
                    Text = "Here it is! 🏷️ Use code WELCOME10 for 10% off. Redeem it here 👇 Hurry, it's for a limited time! 💜",
                    ResourceUrl = couponUrl,
                    IsTerminal = true
                }
            }
        };
    }

    /// <summary>
    /// Example FAQ flow: answer a recurring question and point to the full FAQ page.
    /// </summary>
    private static FlowDefinition BuildFaqExampleFlow(bool spanish)
    {
        // The FAQ page link shared by the answer step of both variants.
        var faqUrl = InstagramAutomationDefaults.ExampleFaqUrl;

        // s1 offers one topic, FAQ_SHIPPING, and its answer step s2 ends the flow with the FAQ
        // link.
        if (spanish)
        {
            return new FlowDefinition
            {
                StartStepKey = "s1",
                Steps = new List<FlowStep>
                {
                    new()
                    {
                        // The question text on s1 is open-ended, but the only path defined is the
                        // single quick reply to s2.
                        Key = "s1",
                        Text = "¡Hola! 🙌 Con gusto te ayudo. ¿Qué te gustaría saber?",
                        QuickReplies = new List<FlowQuickReply>
                        {
                            new() { Label = "Envíos y entregas", Payload = "FAQ_SHIPPING", NextStepKey = "s2" }
                        }
                    },
                    new()
                    {
                        Key = "s2",
                        Text = "Hacemos envíos a todo el país en 2 a 5 días hábiles. 📦 Puedes ver todas las preguntas frecuentes aquí 👇 Si necesitas algo más, aquí estoy. 💜",
                        ResourceUrl = faqUrl,
                        IsTerminal = true
                    }
                }
            };
        }

        // The English variant uses the same keys and payload as the Spanish one.
        return new FlowDefinition
        {
            StartStepKey = "s1",
            Steps = new List<FlowStep>
            {
                new()
                {
                    // Same two-step shape as the Spanish branch: s1 to s2 through FAQ_SHIPPING,
                    // with s2 terminal.
                    Key = "s1",
                    Text = "Hi! 🙌 Happy to help. What would you like to know?",
                    QuickReplies = new List<FlowQuickReply>
                    {
                        new() { Label = "Shipping & delivery", Payload = "FAQ_SHIPPING", NextStepKey = "s2" }
                    }
                },
                new()
                {
                    Key = "s2",
                    Text = "We ship nationwide in 2 to 5 business days. 📦 You can read all our FAQs here 👇 If you need anything else, I'm here. 💜",
                    ResourceUrl = faqUrl,
                    IsTerminal = true
                }
            }
        };
    }

    #endregion
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Data;
using Nop.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Data.Migrations;
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;

namespace Nop.Plugin.Misc.InstagramAutomation;

/// <summary>
/// Instagram automation plugin.
/// </summary>
public partial class InstagramAutomationPlugin : BasePlugin, IMiscPlugin
{
    /// <summary>
    /// Builds the "Event" preset: an invitation step with a quick reply, followed by a final
    /// step that sends the registration link.
    /// </summary>
    /// <param name="spanish">Whether to build the Spanish or the English variant.</param>
    private static FlowDefinition BuildEventExampleFlow(bool spanish)
    {
        // In both languages the first step's quick reply leads to s2. That step is terminal and
        // carries the registration link, so the flow ends after one click.
        var link = InstagramAutomationDefaults.ExampleEventUrl;
        return spanish
            ? new FlowDefinition
            {
                StartStepKey = "s1",
                Steps = new List<FlowStep>
                {
                    new()
                    {
                        Key = "s1",
                        Text = "¡Hola! 🎟️ Estamos organizando un evento y me encantaría que vengas. ¿Te paso los detalles y el registro?",
                        QuickReplies = new List<FlowQuickReply>
                            { new() { Label = "¡Sí, me interesa!", Payload = "EVENT_YES", NextStepKey = "s2" } }
                    },
                    new()
                    {
                        Key = "s2",
                        Text = "¡Genial! 🥳 Regístrate aquí para apartar tu lugar 👇 Los cupos son limitados, así que no lo dejes pasar. ¡Nos vemos ahí! 💜",
                        ResourceUrl = link,
                        IsTerminal = true
                    }
                }
            }
            : new FlowDefinition
            {
                StartStepKey = "s1",
                Steps = new List<FlowStep>
                {
                    new()
                    {
                        Key = "s1",
                        Text = "Hi! 🎟️ We're hosting an event and I'd love for you to join. Want the details and the registration link?",
                        QuickReplies = new List<FlowQuickReply>
                            { new() { Label = "Yes, I'm interested!", Payload = "EVENT_YES", NextStepKey = "s2" } }
                    },
                    new()
                    {
                        Key = "s2",
                        Text = "Awesome! 🥳 Register here to save your spot 👇 Seats are limited, so don't miss out. See you there! 💜",
                        ResourceUrl = link,
                        IsTerminal = true
                    }
                }
            };
    }

    /// <summary>
    /// Builds the "Lead capture" preset: a three-step flow that asks about interest, collects
    /// the customer's email or phone with a wildcard step, then confirms and sends the resource link.
    /// </summary>
    /// <param name="spanish">Whether to build the Spanish or the English variant.</param>
    private static FlowDefinition BuildLeadCaptureExampleFlow(bool spanish)
    {
        // Step s2 has a "*" expectation, so any reply the customer sends, such as an email address
        // or phone number, moves the flow on to the terminal s3.
        var link = InstagramAutomationDefaults.ExampleGuideUrl;
        return spanish
            ? new FlowDefinition
            {
                StartStepKey = "s1",
                Steps = new List<FlowStep>
                {
                    new()
                    {
                        Key = "s1",
                        Text = "¡Hola! 👋 Gracias por tu interés. Tenemos algo que te puede encantar y quiero mandarte la información completa. ¿Te interesa?",
                        QuickReplies = new List<FlowQuickReply>
                            { new() { Label = "Sí, me interesa", Payload = "LEAD_YES", NextStepKey = "s2" } }
                    },
                    new()
                    {
                        Key = "s2",
                        Text = "¡Perfecto! 😊 ¿Me compartes tu correo o tu WhatsApp para enviarte la información y darte seguimiento personalizado?",
                        QuickReplies = new List<FlowQuickReply>
                            { new() { Expected = new List<string> { "*" }, NextStepKey = "s3" } }
                    },
                    new()
                    {
                        Key = "s3",
                        Text = "¡Gracias! 🙌 Ya quedó registrado; en breve te contactamos. Mientras tanto, aquí tienes más información 👇 ¡Excelente día! 💜",
                        ResourceUrl = link,
                        IsTerminal = true
                    }
                }
            }
            : new FlowDefinition
            {
                StartStepKey = "s1",
                Steps = new List<FlowStep>
                {
                    new()
                    {
                        Key = "s1",
                        Text = "Hi! 👋 Thanks for your interest. We have something you might love and I'd like to send you the full details. Interested?",
                        QuickReplies = new List<FlowQuickReply>
                            { new() { Label = "Yes, I'm interested", Payload = "LEAD_YES", NextStepKey = "s2" } }
                    },
                    new()
                    {
                        Key = "s2",
                        Text = "Perfect! 😊 Could you share your email or WhatsApp so I can send you the details and follow up personally?",
                        QuickReplies = new List<FlowQuickReply>
                            { new() { Expected = new List<string> { "*" }, NextStepKey = "s3" } }
                    },
                    new()
                    {
                        Key = "s3",
                        Text = "Thank you! 🙌 You're all set; we'll reach out shortly. Meanwhile, here's more information 👇 Have a great day! 💜",
                        ResourceUrl = link,
                        IsTerminal = true
                    }
                }
            };
    }

    /// <summary>
    /// Builds the "Close the sale" preset: a single-step flow that sends the price plus a direct
    /// purchase link the moment a customer asks, with an offer to help complete the buy.
    /// </summary>
    /// <param name="spanish">Whether to build the Spanish or the English variant.</param>
    private static FlowDefinition BuildCloseSaleExampleFlow(bool spanish)
    {
        // This flow has a single step that is both the start and the terminal step, so one message
        // carrying the checkout link ends the flow.
        var text = spanish
            ? "¡Hola! 😊 Gracias por preguntar. Aquí tienes el precio y todos los detalles; puedes comprarlo directo en este enlace 👇 Si tienes cualquier duda, escríbeme y te ayudo a completar tu compra. 💜"
            : "Hi! 😊 Thanks for asking. Here's the price and all the details; you can buy it directly through this link 👇 If you have any questions, message me and I'll help you complete your purchase. 💜";
        // The StartStepKey must equal the Key of a step in the list, otherwise the flow has no
        // entry point.
        return new FlowDefinition
        {
            StartStepKey = "s1",
            Steps = new List<FlowStep>
            {
                new() { Key = "s1", Text = text, ResourceUrl = InstagramAutomationDefaults.ExampleCheckoutUrl, IsTerminal = true }
            }
        };
    }

    /// <summary>
    /// Builds the "Urgency + promo" preset: a single-step flow pairing a time-limited promo code
    /// with a coupon link.
    /// </summary>
    /// <param name="spanish">Whether to build the Spanish or the English variant.</param>
    private static FlowDefinition BuildUrgencyPromoExampleFlow(bool spanish)
    {
        // The PROMO10 code and the 10% appear only in this text. Changing the actual coupon does
        // not update the message.
        var text = spanish
            ? "¡Llegaste a tiempo! ⏳ Usa el código PROMO10 y llévate un 10% de descuento. Solo quedan unos cuantos y la promo termina pronto, así que canjéalo ya 👇 ¡No lo dejes ir! 🔥"
            : "You made it in time! ⏳ Use code PROMO10 for 10% off. Only a few left and the promo ends soon, so redeem it now 👇 Don't let it slip away! 🔥";
        return new FlowDefinition
        {
            StartStepKey = "s1",
            Steps = new List<FlowStep>
            {
                new() { Key = "s1", Text = text, ResourceUrl = InstagramAutomationDefaults.ExampleCouponUrl, IsTerminal = true }
            }
        };
    }

    /// <summary>
    /// Order matters: the migrations create the plugin tables before anything else runs, so the
    /// flow-template seeding at the end has tables to write into.
    /// </summary>
    public override async Task InstallAsync()
    {
        // Plugin tables first, then settings, strings and permissions.
        _migrationManager.ApplyUpMigrations(
            typeof(Migration_0001_Schema).Assembly,
            MigrationProcessType.Installation);

        // The verify token is stored only in encrypted form, while the Telegram webhook secret is
        // stored as plain text. The digest defaults here are Weekly mode at 10:00 on days 1 to 5,
        // and they differ from the property defaults of 09:00 and Interval mode.
        await _settingService.SaveSettingAsync(new InstagramAutomationSettings
        {
            GraphApiVersion = InstagramAutomationDefaults.GraphApiVersion,
            WebhookVerifyTokenEncrypted = _encryptionService.EncryptText(GenerateVerifyToken()),
            TelegramWebhookSecret = GenerateTelegramWebhookSecret(),
            NotifyByEmail = true,
            DigestScheduleModeId = (int)DigestScheduleMode.Weekly,
            DigestTimeOfDay = "10:00",
            DigestDaysOfWeek = "1,2,3,4,5"
        });

        // Locale strings and permissions come before the schedule task and the example flows. The
        // base call at the end marks the plugin as installed only after every step has succeeded.
        await InstallLocaleResourcesAsync();
        await _permissionService.InsertPermissionsAsync();
        await EnsureAutomationScheduleTaskAsync();
        await EnsureExampleFlowTemplatesAsync();

        await base.InstallAsync();
    }

    /// <summary>
    /// Plugin update: refreshes locale resources and permissions, removes obsolete resources
    /// and seeds settings added in later versions with their defaults (never overwriting
    /// values already saved).
    /// </summary>
    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Re-running the resource install adds strings introduced since the last version. The
        // deletes that follow remove keys that no longer have a setting or screen.
        await InstallLocaleResourcesAsync();
        await _localizationService.DeleteLocaleResourceAsync("Plugins.Misc.InstagramAutomation.Fields.NotifyByPush");
        await _localizationService.DeleteLocaleResourceAsync("Plugins.Misc.InstagramAutomation.Fields.NotifyByPush.Hint");
        await _localizationService.DeleteLocaleResourceAsync("Plugins.Misc.InstagramAutomation.FlowTemplate.Designer.Mode");
        await _localizationService.DeleteLocaleResourceAsync("Plugins.Misc.InstagramAutomation.FlowTemplate.Mode.Single");
        await _localizationService.DeleteLocaleResourceAsync("Plugins.Misc.InstagramAutomation.FlowTemplate.Mode.Single.Hint");
        await _localizationService.DeleteLocaleResourceAsync("Plugins.Misc.InstagramAutomation.FlowTemplate.Mode.Guided");
        await _localizationService.DeleteLocaleResourceAsync("Plugins.Misc.InstagramAutomation.FlowTemplate.Mode.Guided.Hint");
        await _localizationService.DeleteLocaleResourceAsync("Plugins.Misc.InstagramAutomation.License.Fields.EnforcementEnabled");
        await _localizationService.DeleteLocaleResourceAsync("Plugins.Misc.InstagramAutomation.License.Fields.EnforcementEnabled.Hint");
        await _permissionService.InsertPermissionsAsync();

        // The loaded object holds the stored value where one exists and the property default where
        // none exists. Saving a property only when SettingExistsAsync reports it missing therefore
        // stores its default, for example 5 for FlowMessageCooldownSeconds, and leaves values the
        // owner has already set untouched.
        var oldSettings = await _settingService.LoadSettingAsync<InstagramAutomationSettings>();

        // Settings missing from storage load with their defaults; persist them.
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.FlowMessageCooldownSeconds))
            await _settingService.SaveSettingAsync(oldSettings, x => x.FlowMessageCooldownSeconds, 0, false);
        // Each check-then-save pair stands alone, so rerunning UpdateAsync does no harm. Store id
        // 0 writes the shared value, and passing false leaves the cache to be cleared once after
        // all the saves.
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.MaxFlowPendingPerUserPerWindow))
            await _settingService.SaveSettingAsync(oldSettings, x => x.MaxFlowPendingPerUserPerWindow, 0, false);

        // Structured-flow re-ask settings.
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.FlowDefaultReaskAfterMinutes))
            await _settingService.SaveSettingAsync(oldSettings, x => x.FlowDefaultReaskAfterMinutes, 0, false);
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.FlowDefaultReaskRetries))
            await _settingService.SaveSettingAsync(oldSettings, x => x.FlowDefaultReaskRetries, 0, false);

        // Mismatch setting.
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.FlowMismatchMaxReprompts))
            await _settingService.SaveSettingAsync(oldSettings, x => x.FlowMismatchMaxReprompts, 0, false);

        // Conversation digest settings.
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.DigestCooldownMinutes))
            await _settingService.SaveSettingAsync(oldSettings, x => x.DigestCooldownMinutes, 0, false);
        // An upgraded install with no stored mode gets the property default of 0, not the 3 that a
        // fresh install writes.
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.DigestScheduleModeId))
            await _settingService.SaveSettingAsync(oldSettings, x => x.DigestScheduleModeId, 0, false);
        // On upgrade this stores the property default of "09:00", while a fresh install gets
        // "10:00".
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.DigestTimeOfDay))
            await _settingService.SaveSettingAsync(oldSettings, x => x.DigestTimeOfDay, 0, false);
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.DigestEveryNDays))
            await _settingService.SaveSettingAsync(oldSettings, x => x.DigestEveryNDays, 0, false);
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.DigestDaysOfWeek))
            await _settingService.SaveSettingAsync(oldSettings, x => x.DigestDaysOfWeek, 0, false);
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.DigestCatchUpGraceMinutes))
            await _settingService.SaveSettingAsync(oldSettings, x => x.DigestCatchUpGraceMinutes, 0, false);

        // Critical alert settings.
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.CriticalAlertReminderMinutes))
            await _settingService.SaveSettingAsync(oldSettings, x => x.CriticalAlertReminderMinutes, 0, false);

        // Token refresh settings.
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.TokenRefreshThresholdDays))
            await _settingService.SaveSettingAsync(oldSettings, x => x.TokenRefreshThresholdDays, 0, false);

        // Telegram approval settings.
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.TelegramApprovalEnabled))
            await _settingService.SaveSettingAsync(oldSettings, x => x.TelegramApprovalEnabled, 0, false);

        // Every install gets its own webhook secret: backfill it for settings saved by an
        // older version (which had no TelegramWebhookSecret value).
        if (string.IsNullOrWhiteSpace(oldSettings.TelegramWebhookSecret))
        {
            // The backfill also runs when a stored secret is only whitespace, so such a value is
            // replaced by a new secret rather than kept.
            oldSettings.TelegramWebhookSecret = GenerateTelegramWebhookSecret();
            await _settingService.SaveSettingAsync(oldSettings, x => x.TelegramWebhookSecret, 0, false);
        }

        // License purchase link.
        if (!await _settingService.SettingExistsAsync(oldSettings, x => x.LicensePurchaseUrl))
            await _settingService.SaveSettingAsync(oldSettings, x => x.LicensePurchaseUrl, 0, false);

        // The cache is cleared before the schedule-task and template steps, so any settings they
        // read reflect the values just saved.
        await _settingService.ClearCacheAsync();

        await EnsureAutomationScheduleTaskAsync();
        await EnsureExampleFlowTemplatesAsync();

        // Drop the obsolete license enforcement setting row.
        var enforcementRowName = "InstagramAutomationSettings.LicenseEnforcementEnabled".ToLowerInvariant();
        var enforcementRows = (await _settingService.GetAllSettingsAsync())
            .Where(setting => setting.Name.Equals(enforcementRowName, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // The delete is skipped when there are no rows, so updates after the first one do nothing
        // here.
        if (enforcementRows.Count > 0)
            await _settingService.DeleteSettingsAsync(enforcementRows);
        // The second clear drops cached values for the rows that were just deleted.
        await _settingService.ClearCacheAsync();

        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        // Uninstall removes only the task and the permissions. Settings, locale strings and tables
        // are not touched in this method.
        var task = await _scheduleTaskService.GetTaskByTypeAsync(InstagramAutomationDefaults.AutomationTaskType);
        if (task is not null)
            await _scheduleTaskService.DeleteTaskAsync(task);

        // Deleting each permission by its system name covers the full list from the config
        // manager, not only the permissions a given version inserted.
        foreach (var permission in InstagramPermissionConfigManager.AllPermissionSystemNames)
            await _permissionService.DeletePermissionAsync(permission);

        await base.UninstallAsync();
    }

    /// <summary>
    /// Whether a schedule task entry belongs to this plugin, matched by the type name suffix
    /// or by the task name, so the match survives namespace changes.
    /// </summary>
    /// <param name="task">The schedule task entry to inspect.</param>
    internal static bool IsAutomationTask(ScheduleTask task)
    {
        // A null Type counts as empty, so a task with no type can still match by its name. Both
        // checks ignore case.
        return (task.Type ?? string.Empty).EndsWith(".InstagramAutomationTask", StringComparison.OrdinalIgnoreCase)
            || string.Equals(task.Name, InstagramAutomationDefaults.AutomationTaskName, StringComparison.OrdinalIgnoreCase);
    }
}

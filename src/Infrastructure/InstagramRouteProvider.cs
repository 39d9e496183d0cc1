/*
 * Maps three named controller routes into ASP.NET Core endpoint routing: a public Instagram
 * webhook, a Telegram webhook whose path comes from InstagramAutomationDefaults, and the admin
 * configuration page. Each route name is taken from InstagramAutomationDefaults, so other code can
 * build these URLs by name.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;

namespace Nop.Plugin.Misc.InstagramAutomation.Infrastructure;

/// <summary>
/// Registers routes for the plugin.
/// </summary>
public class InstagramRouteProvider : BaseRouteProvider, IRouteProvider
{
    /// <summary>
    /// Register routes.
    /// </summary>
    /// <param name="endpointRouteBuilder">Route builder.</param>
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        endpointRouteBuilder.MapControllerRoute(InstagramAutomationDefaults.WebhookRouteName,
            "Plugins/InstagramAutomation/webhook",
            new { controller = "InstagramWebhook", action = "Index" });

        endpointRouteBuilder.MapControllerRoute(InstagramAutomationDefaults.TelegramWebhookRouteName,
            InstagramAutomationDefaults.TelegramWebhookPath,
            new { controller = "InstagramTelegramWebhook", action = "Index" });

        // The Admin area value makes views for this route resolve through the Admin-area search
        // paths, which ViewLocationExpander extends with the plugin's own folder.
        endpointRouteBuilder.MapControllerRoute(InstagramAutomationDefaults.ConfigurationRouteName,
            "Admin/InstagramAutomation/Configure",
            new { controller = "InstagramConfiguration", action = "Configure", area = AreaNames.ADMIN });
    }

    /// <summary>
    /// Priority.
    /// </summary>
    public int Priority => 100;
}

/*
 * Wires the plugin into the host at startup. ConfigureServices registers the Razor view expander,
 * two named HTTP clients, the plugin's services with scoped lifetime, and a per-IP fixed-window
 * rate-limit policy for the webhook. Configure then adds the rate-limiting middleware to the
 * request pipeline. Both methods read the same CommonConfig.PermitLimit setting: the global
 * limiter is cleared, and this plugin adds the middleware, only when that setting is zero or
 * below. Order 3000 places Configure late among startup components.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Plugin.Misc.InstagramAutomation.Factories;
using Nop.Plugin.Misc.InstagramAutomation.Licensing;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Nop.Plugin.Misc.InstagramAutomation.Services.Dashboard;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;
using Nop.Plugin.Misc.InstagramAutomation.Services.Graph;
using Nop.Plugin.Misc.InstagramAutomation.Services.Library;
using Nop.Plugin.Misc.InstagramAutomation.Services.Notifications;
using Nop.Plugin.Misc.InstagramAutomation.Services.Onboarding;
using Nop.Plugin.Misc.InstagramAutomation.Services.ScheduleTasks;
using Nop.Web.Framework.Infrastructure.Extensions;
using System.Threading.RateLimiting;

namespace Nop.Plugin.Misc.InstagramAutomation.Infrastructure;

/// <summary>
/// Represents plugin services registration.
/// </summary>
public class PluginNopStartup : INopStartup
{
    /// <summary>
    /// Marks that UseRateLimiter was registered.
    /// </summary>
    private const string RATE_LIMITER_ADDED_KEY = "nop.ratelimiter.pipeline.added";

    /// <summary>
    /// Register services.
    /// </summary>
    /// <param name="services">Service collection.</param>
    /// <param name="configuration">Configuration.</param>
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // Without this expander, Admin-area views for the plugin's controllers would be searched
        // only in the host's default locations.
        services.Configure<RazorViewEngineOptions>(options =>
        {
            options.ViewLocationExpanders.Add(new ViewLocationExpander());
        });

        // Named clients let other services ask the client factory for these names, and both
        // clients are passed through WithProxy from the framework extensions.
        services.AddHttpClient(InstagramAutomationDefaults.MetaGraphHttpClientName).WithProxy();
        services.AddHttpClient(InstagramAutomationDefaults.TelegramHttpClientName).WithProxy();

        // Every registration here is scoped, so within one request or scope all consumers share a
        // single instance, and that instance is dropped when the scope ends.
        services.AddScoped<InstagramAdminModelFactory>();
        services.AddScoped<ISocialEventLogService, SocialEventLogService>();
        services.AddScoped<IMetaGraphService, MetaGraphService>();
        services.AddScoped<IMetaGraphRateLimiter, MetaGraphRateLimiter>();
        services.AddScoped<IInstagramAccountService, InstagramAccountService>();
        services.AddScoped<IInstagramTokenService, InstagramTokenService>();
        services.AddScoped<IInstagramWebhookService, InstagramWebhookService>();
        services.AddScoped<ITelegramApprovalWebhookService, TelegramApprovalWebhookService>();
        services.AddScoped<IInstagramKeywordService, InstagramKeywordService>();
        services.AddScoped<IInstagramPendingReplyService, InstagramPendingReplyService>();
        services.AddScoped<IInstagramEventService, InstagramEventService>();
        services.AddScoped<IInstagramConversationService, InstagramConversationService>();
        services.AddScoped<IInstagramProcessedMessageService, InstagramProcessedMessageService>();
        services.AddScoped<IInstagramConversationPoller, InstagramConversationPollerService>();
        services.AddScoped<IOptOutService, OptOutService>();
        services.AddScoped<IFlowTemplateService, FlowTemplateService>();
        services.AddScoped<IInstagramFlowButtonService, InstagramFlowButtonService>();
        services.AddScoped<IInstagramFlowReaskPhraseService, InstagramFlowReaskPhraseService>();
        services.AddScoped<IInstagramLibraryUsageService, InstagramLibraryUsageService>();
        services.AddScoped<IFlowDefinitionParser, FlowDefinitionParser>();
        services.AddScoped<IInstagramAutomationService, InstagramAutomationService>();
        services.AddScoped<IInstagramAutomationRunner, InstagramAutomationRunner>();
        services.AddScoped<INotificationLanguageResolver, NotificationLanguageResolver>();
        services.AddScoped<IEmailNotificationService, EmailNotificationService>();
        services.AddScoped<ITelegramNotificationService, TelegramNotificationService>();
        services.AddScoped<IPushNotificationService, PushNotificationService>();
        services.AddScoped<IDigestScheduleEvaluator, DigestScheduleEvaluator>();
        services.AddScoped<INotificationDispatcher, NotificationDispatcher>();
        services.AddScoped<IInstagramDashboardService, InstagramDashboardService>();
        services.AddScoped<IInstagramSetupStatusService, InstagramSetupStatusService>();
        services.AddScoped<IInstagramAutomationLicenseService, InstagramAutomationLicenseService>();

        services.Configure<RateLimiterOptions>(options =>
        {
            // A PermitLimit of zero or below clears any global limiter, leaving named policies
            // such as the webhook one in force; this is the same condition under which Configure
            // adds the middleware.
            if (Singleton<AppSettings>.Instance.Get<CommonConfig>().PermitLimit <= 0)
                options.GlobalLimiter = null;

            // Webhook partition: keyed by the connecting peer IP.
            options.AddPolicy(policyName: InstagramAutomationDefaults.WebhookRateLimitPolicyName, httpContext =>
            {
                // Requests with no known remote address all fall into the partition keyed by
                // IPAddress.None, so they are limited together as if they were one client.
                var key = httpContext.Connection.RemoteIpAddress?.ToString() ?? System.Net.IPAddress.None.ToString();

                // The ig-webhook: prefix keeps these partition keys apart from those of other
                // policies. Each IP gets WebhookRateLimitPermitPerMinute requests per one-minute
                // window, and the count refills automatically. QueueLimit 0 rejects a request
                // beyond the limit at once instead of making it wait; if the limit were 60, the
                // 61st request inside the same minute would be refused.
                return RateLimitPartition.GetFixedWindowLimiter($"ig-webhook:{key}", _ =>
                    new FixedWindowRateLimiterOptions
                    {
                        AutoReplenishment = true,
                        PermitLimit = InstagramAutomationDefaults.WebhookRateLimitPermitPerMinute,
                        QueueLimit = 0,
                        Window = TimeSpan.FromMinutes(1)
                    });
            });
        });
    }

    /// <summary>
    /// Configure the application HTTP request pipeline.
    /// </summary>
    /// <param name="application">Application builder.</param>
    public void Configure(IApplicationBuilder application)
    {
        // With a positive PermitLimit, this method adds no middleware and leaves the pipeline
        // unchanged.
        if (Singleton<AppSettings>.Instance.Get<CommonConfig>().PermitLimit > 0)
            return;

        // application.Properties is shared by every startup component that configures this
        // builder, so this key lets UseRateLimiter run at most once, even if several components
        // reach this point.
        if (application.Properties.ContainsKey(RATE_LIMITER_ADDED_KEY))
            return;

        application.Properties[RATE_LIMITER_ADDED_KEY] = true;
        application.UseRateLimiter();
    }

    /// <summary>
    /// Late pipeline components registration order.
    /// </summary>
    public int Order => 3000;
}

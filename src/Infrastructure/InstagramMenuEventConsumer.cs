/*
 * Adds the plugin's section to the admin menu each time that menu is built. HandleEventAsync first
 * checks that a plugin loads under the plugin's system name. It then builds a root node with two
 * direct pages and three groups (operation, configuration, diagnostics), filling them through
 * BuildChildAsync and BuildGroupAsync, and finally appends the root under the event's root menu
 * item. Every title is a localized resource looked up under the plugin's locale prefix, and every
 * leaf is gated by one permission name from InstagramPermissionConfigManager.
 */
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace Nop.Plugin.Misc.InstagramAutomation.Infrastructure;

public class InstagramMenuEventConsumer : IConsumer<AdminMenuCreatedEvent>
{
    private readonly ILocalizationService _localizationService;
    private readonly IPluginManager<IPlugin> _pluginManager;

    public InstagramMenuEventConsumer(
        ILocalizationService localizationService,
        IPluginManager<IPlugin> pluginManager)
    {
        _localizationService = localizationService;
        _pluginManager = pluginManager;
    }

    /// <summary>
    /// Builds a clickable leaf. Its system name is the menu root name, a dot and the suffix, so
    /// "Dashboard" becomes "&lt;root&gt;.Dashboard". Its URL comes from the event for the given
    /// controller and action, and the single entry in PermissionNames decides who may see it.
    /// </summary>
    private async Task<AdminMenuItem> BuildChildAsync(
        AdminMenuCreatedEvent eventMessage,
        string systemNameSuffix,
        string resourceKey,
        string controller,
        string action,
        string permission,
        string iconClass)
    {
        return new AdminMenuItem
        {
            SystemName = $"{InstagramAutomationDefaults.MenuRootSystemName}.{systemNameSuffix}",
            Title = await _localizationService.GetResourceAsync(resourceKey),
            Url = eventMessage.GetMenuItemUrl(controller, action),
            Visible = true,
            IconClass = iconClass,
            PermissionNames = new List<string> { permission }
        };
    }

    /// <summary>
    /// Unlike BuildChildAsync, this sets no Url and no PermissionNames, so a group serves only as a
    /// container for the leaves added to its ChildNodes.
    /// </summary>
    private async Task<AdminMenuItem> BuildGroupAsync(string systemNameSuffix, string resourceKey, string iconClass)
    {
        return new AdminMenuItem
        {
            SystemName = $"{InstagramAutomationDefaults.MenuRootSystemName}.{systemNameSuffix}",
            Title = await _localizationService.GetResourceAsync(resourceKey),
            Visible = true,
            IconClass = iconClass
        };
    }

    /// <summary>
    /// Joins the plugin's locale prefix and a short key with a dot, so "Menu.Root" becomes
    /// "&lt;prefix&gt;.Menu.Root", the form GetResourceAsync is called with throughout.
    /// </summary>
    private static string Resource(string key) => $"{InstagramAutomationDefaults.LocalePrefix}.{key}";

    public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
    {
        var plugin = await _pluginManager.LoadPluginBySystemNameAsync(InstagramAutomationDefaults.SystemName);
        // When no plugin is returned for the system name, the method leaves the menu untouched and
        // adds nothing.
        if (plugin == null)
            return;

        // The root has no URL; it only groups the other entries, and its system name is the one
        // every child system name is built from.
        var root = new AdminMenuItem
        {
            SystemName = InstagramAutomationDefaults.MenuRootSystemName,
            Title = await _localizationService.GetResourceAsync(Resource("Menu.Root")),
            Visible = true,
            IconClass = "fab fa-instagram"
        };

        // Onboarding reuses the dashboard permission, so anyone allowed to see the dashboard also
        // sees onboarding.
        root.ChildNodes.Add(await BuildChildAsync(eventMessage, "Onboarding", Resource("Menu.Onboarding"),
            "InstagramOnboarding", "Index", InstagramPermissionConfigManager.DASHBOARD, "fas fa-rocket"));

        root.ChildNodes.Add(await BuildChildAsync(eventMessage, "Dashboard", Resource("Menu.Dashboard"),
            "InstagramDashboard", "Index", InstagramPermissionConfigManager.DASHBOARD, "fas fa-chart-line"));

        var operation = await BuildGroupAsync("Group.Operation", Resource("Menu.Group.Operation"), "fas fa-cogs");
        operation.ChildNodes.Add(await BuildChildAsync(eventMessage, "ApprovalQueue", Resource("Menu.ApprovalQueue"),
            "InstagramApprovalQueue", "List", InstagramPermissionConfigManager.APPROVAL_QUEUE, "fas fa-inbox"));
        operation.ChildNodes.Add(await BuildChildAsync(eventMessage, "Keywords", Resource("Menu.Keywords"),
            "InstagramKeyword", "List", InstagramPermissionConfigManager.KEYWORDS, "fas fa-comment-dots"));
        operation.ChildNodes.Add(await BuildChildAsync(eventMessage, "FlowTemplates", Resource("Menu.FlowTemplates"),
            "InstagramFlowTemplate", "List", InstagramPermissionConfigManager.FLOW_TEMPLATES, "fas fa-project-diagram"));
        operation.ChildNodes.Add(await BuildChildAsync(eventMessage, "Library", Resource("Menu.Library"),
            "InstagramLibrary", "Index", InstagramPermissionConfigManager.LIBRARY, "fas fa-book"));
        // Opt-outs are gated by the approval-queue permission rather than by a permission of their
        // own.
        operation.ChildNodes.Add(await BuildChildAsync(eventMessage, "OptOuts", Resource("Menu.OptOuts"),
            "InstagramOptOut", "List", InstagramPermissionConfigManager.APPROVAL_QUEUE, "fas fa-ban"));
        // Entries appear in the order of the Add calls, so a group must be filled before it is
        // added to the root.
        root.ChildNodes.Add(operation);

        var configuration = await BuildGroupAsync("Group.Configuration", Resource("Menu.Group.Configuration"), "fas fa-sliders-h");
        configuration.ChildNodes.Add(await BuildChildAsync(eventMessage, "Accounts", Resource("Menu.Accounts"),
            "InstagramAccount", "List", InstagramPermissionConfigManager.ACCOUNTS, "fas fa-user-circle"));
        configuration.ChildNodes.Add(await BuildChildAsync(eventMessage, "MetaApp", Resource("Menu.MetaApp"),
            "InstagramMetaApp", "Index", InstagramPermissionConfigManager.META_APP, "fas fa-puzzle-piece"));
        configuration.ChildNodes.Add(await BuildChildAsync(eventMessage, "Configuration", Resource("Menu.Configuration"),
            "InstagramConfiguration", "Configure", InstagramPermissionConfigManager.CONFIGURATION, "fas fa-cog"));
        root.ChildNodes.Add(configuration);

        var diagnostics = await BuildGroupAsync("Group.Diagnostics", Resource("Menu.Group.Diagnostics"), "fas fa-stethoscope");
        diagnostics.ChildNodes.Add(await BuildChildAsync(eventMessage, "Events", Resource("Menu.Events"),
            "InstagramEvent", "List", InstagramPermissionConfigManager.EVENTS, "fas fa-bolt"));
        diagnostics.ChildNodes.Add(await BuildChildAsync(eventMessage, "Logs", Resource("Menu.Logs"),
            "InstagramLog", "List", InstagramPermissionConfigManager.LOGS, "fas fa-clipboard-list"));
        root.ChildNodes.Add(diagnostics);

        // Attaching the root last hands the event's menu a tree that is already complete.
        eventMessage.RootMenuItem.ChildNodes.Add(root);
    }
}

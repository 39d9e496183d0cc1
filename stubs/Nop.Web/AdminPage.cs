// Stand-in for nopCommerce's admin area: the host's own /Admin page (the admin menu, the schedule tasks, plugin install and uninstall).
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Antiforgery;
using Nop.Services.Events;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Menu;

namespace Nop.Web;

public static class AdminPage
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/Admin", (Func<HttpContext, Task<IResult>>)RenderAsync);
        app.MapPost("/Admin/Host/Task/{id:int}/Toggle", (HttpContext context, int id) => OnTaskAsync(context, id, runNow: false));
        app.MapPost("/Admin/Host/Task/{id:int}/Run", (HttpContext context, int id) => OnTaskAsync(context, id, runNow: true));
        app.MapPost("/Admin/Host/Plugin/{systemName}/Install", (HttpContext context, string systemName) => OnPluginAsync(context, systemName, install: true));
        app.MapPost("/Admin/Host/Plugin/{systemName}/Uninstall", (HttpContext context, string systemName) => OnPluginAsync(context, systemName, install: false));
    }

    private static async Task<IResult> RenderAsync(HttpContext context)
    {
        var services = context.RequestServices;
        var token = services.GetRequiredService<IAntiforgery>().GetAndStoreTokens(context);
        string Form(string action, string label) =>
            $"<form method=\"post\" action=\"{action}\" style=\"display:inline\"><input type=\"hidden\" name=\"{token.FormFieldName}\" value=\"{token.RequestToken}\"/><button type=\"submit\">{label}</button></form>";

        var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Admin</title></head><body><h1>Administration</h1>");

        var root = new AdminMenuItem { SystemName = "Home", Title = "Admin", Visible = true };
        var menuCreated = new AdminMenuCreatedEvent(root);
        foreach (var consumer in services.GetServices<IConsumer<AdminMenuCreatedEvent>>())
            await consumer.HandleEventAsync(menuCreated);
        html.Append("<h2>Menu</h2>");
        await AppendMenuAsync(html, root.ChildNodes, services.GetRequiredService<IPermissionService>());

        html.Append("<h2>Plugins</h2><table border=\"1\"><tr><th>Plugin</th><th>Version</th><th>Installed</th><th></th></tr>");
        var installedPlugins = services.GetRequiredService<InstalledPlugins>();
        foreach (var descriptor in services.GetServices<PluginDescriptor>())
        {
            var installedVersion = installedPlugins.GetInstalledVersion(descriptor.SystemName);
            var configure = installedVersion == null ? string.Empty : $" <a href=\"{descriptor.CreateInstance(services).GetConfigurationPageUrl()}\">Configure</a>";
            html.Append($"<tr><td>{Encode(descriptor.FriendlyName)} ({Encode(descriptor.SystemName)})</td><td>{Encode(descriptor.Version)}</td><td>{Encode(installedVersion ?? "no")}</td><td>")
                .Append(installedVersion == null
                    ? Form($"/Admin/Host/Plugin/{descriptor.SystemName}/Install", "Install")
                    : Form($"/Admin/Host/Plugin/{descriptor.SystemName}/Uninstall", "Uninstall") + configure)
                .Append("</td></tr>");
        }

        html.Append("</table><h2>Schedule tasks</h2><table border=\"1\"><tr><th>Name</th><th>Seconds</th><th>Enabled</th><th>Last start (UTC)</th><th>Last success (UTC)</th><th></th></tr>");
        foreach (var task in await services.GetRequiredService<IScheduleTaskService>().GetAllTasksAsync(showHidden: true))
        {
            html.Append($"<tr><td>{Encode(task.Name)}</td><td>{task.Seconds}</td><td>{(task.Enabled ? "yes" : "no")}</td><td>{task.LastStartUtc:u}</td><td>{task.LastSuccessUtc:u}</td><td>")
                .Append(Form($"/Admin/Host/Task/{task.Id}/Toggle", task.Enabled ? "Disable" : "Enable"))
                .Append(Form($"/Admin/Host/Task/{task.Id}/Run", "Run now"))
                .Append("</td></tr>");
        }

        html.Append("</table></body></html>");
        return Results.Content(html.ToString(), "text/html; charset=utf-8");
    }

    private static async Task AppendMenuAsync(StringBuilder html, IList<AdminMenuItem> items, IPermissionService permissionService)
    {
        html.Append("<ul>");
        foreach (var item in items.Where(item => item.Visible))
        {
            var permitted = item.PermissionNames.Count == 0;
            foreach (var permission in item.PermissionNames)
                permitted = permitted || await permissionService.AuthorizeAsync(permission);
            if (!permitted)
                continue;

            html.Append("<li>").Append(string.IsNullOrEmpty(item.Url)
                ? Encode(item.Title)
                : $"<a href=\"{Encode(item.Url)}\">{Encode(item.Title)}</a>");
            if (item.ChildNodes.Count > 0)
                await AppendMenuAsync(html, item.ChildNodes, permissionService);
            html.Append("</li>");
        }

        html.Append("</ul>");
    }

    private static async Task<IResult> OnTaskAsync(HttpContext context, int id, bool runNow)
    {
        var services = context.RequestServices;
        await services.GetRequiredService<IAntiforgery>().ValidateRequestAsync(context);
        if (runNow)
        {
            await services.GetRequiredService<ScheduleTaskRunner>().RunAsync(id);
            return Results.Redirect("/Admin");
        }

        var taskService = services.GetRequiredService<IScheduleTaskService>();
        var task = (await taskService.GetAllTasksAsync(showHidden: true)).FirstOrDefault(task => task.Id == id);
        if (task == null)
            return Results.NotFound();

        task.Enabled = !task.Enabled;
        if (task.Enabled)
            task.LastEnabledUtc = DateTime.UtcNow;
        await taskService.UpdateTaskAsync(task);
        return Results.Redirect("/Admin");
    }

    private static async Task<IResult> OnPluginAsync(HttpContext context, string systemName, bool install)
    {
        var services = context.RequestServices;
        await services.GetRequiredService<IAntiforgery>().ValidateRequestAsync(context);
        var descriptor = services.GetServices<PluginDescriptor>().FirstOrDefault(descriptor => descriptor.SystemName == systemName);
        if (descriptor == null)
            return Results.NotFound();

        if (install)
            await NopHost.InstallOrUpdateAsync(services, descriptor);
        else
            await descriptor.CreateInstance(services).UninstallAsync();

        return Results.Redirect("/Admin");
    }

    private static string Encode(string value) => WebUtility.HtmlEncode(value);
}

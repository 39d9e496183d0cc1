/*
 * Adds two plugin-folder view paths ahead of Razor's default search list for Admin-area requests,
 * so the plugin's controller views and shared views are found before the host's. Requests in other
 * areas keep the default list.
 */
using Microsoft.AspNetCore.Mvc.Razor;

namespace Nop.Plugin.Misc.InstagramAutomation.Infrastructure;

/// <summary>
/// Adds plugin Admin view locations.
/// </summary>
public class ViewLocationExpander : IViewLocationExpander
{
    private const string PLUGIN_NAME = "Misc.InstagramAutomation";
    private const string ADMIN_AREA = "Admin";

    public void PopulateValues(ViewLocationExpanderContext context)
    {
    }

    public IEnumerable<string> ExpandViewLocations(ViewLocationExpanderContext context, IEnumerable<string> viewLocations)
    {
        if (context.AreaName != ADMIN_AREA)
            return viewLocations;

        // For the shared path, a view name such as "FooViewComponent" becomes "Foo", so shared
        // component views are looked up by their short name.
        var adminViewLocations = new[]
        {
            $"/Plugins/{PLUGIN_NAME}/Areas/Admin/Views/{context.ControllerName}/{context.ViewName}.cshtml",
            $"/Plugins/{PLUGIN_NAME}/Areas/Admin/Views/Shared/{context.ViewName.Replace("ViewComponent", string.Empty)}.cshtml"
        };

        return adminViewLocations.Concat(viewLocations);
    }
}

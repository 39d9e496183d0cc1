// Stand-in for nopCommerce's Nop.Web.Framework: the admin access and permission filter attributes.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Security;

namespace Nop.Web.Framework.Mvc.Filters;

/// <summary>
/// What to answer when a permission check fails.
/// </summary>
public enum CustomerPermissionAction
{
    /// <summary>
    /// Redirect to the access denied page.
    /// </summary>
    Redirect
}

/// <summary>
/// Restricts a controller or action to customers allowed into the admin area.
/// </summary>
/// <remarks>The check itself is not part of the stand-in yet; the attribute only carries its arguments.</remarks>
public class AuthorizeAdminAttribute : ActionFilterAttribute
{
    /// <param name="ignore">True to skip the check (e.g. on an action of a restricted controller).</param>
    public AuthorizeAdminAttribute(bool ignore = false)
    {
        IgnoreFilter = ignore;
    }

    public bool IgnoreFilter { get; }
}

/// <summary>
/// Restricts a controller or action to customers with a permission.
/// </summary>
/// <remarks>The check itself is not part of the stand-in yet; the attribute only carries its arguments.</remarks>
public class CheckPermissionAttribute : ActionFilterAttribute
{
    /// <param name="ignore">True to skip the check.</param>
    public CheckPermissionAttribute(string permissionSystemName,
        CustomerPermissionAction action = CustomerPermissionAction.Redirect, bool ignore = false)
    {
        PermissionSystemName = permissionSystemName;
        Action = action;
        IgnoreFilter = ignore;
    }

    public string PermissionSystemName { get; }

    public CustomerPermissionAction Action { get; }

    public bool IgnoreFilter { get; }

    /// <summary>
    /// Asks the permission service; a refused request gets the access-denied result.
    /// </summary>
    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var permissionService = context.HttpContext.RequestServices.GetRequiredService<IPermissionService>();
        if (IgnoreFilter || await permissionService.AuthorizeAsync(PermissionSystemName))
        {
            await next();
            return;
        }

        context.Result = new ContentResult
        {
            StatusCode = 403,
            ContentType = "text/html; charset=utf-8",
            Content = $"<h1>Access denied</h1><p>You do not have the permission \"{PermissionSystemName}\".</p><p><a href=\"/Admin\">Back to /Admin</a></p>"
        };
    }
}

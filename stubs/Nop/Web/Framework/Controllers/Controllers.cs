// Stand-in for nopCommerce's Nop.Web.Framework: the controller base classes and the form-button parameter attribute.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Nop.Web.Framework.Controllers;

/// <summary>
/// Base class of the platform's controllers.
/// </summary>
public abstract class BaseController : Controller
{
    /// <summary>
    /// Returns a JSON error that the admin grids display.
    /// </summary>
    protected virtual JsonResult ErrorJson(string error)
    {
        return Json(new { error });
    }

    /// <summary>
    /// Returns the JSON error answered when the current customer lacks a permission.
    /// </summary>
    protected virtual Task<JsonResult> AccessDeniedJsonAsync()
    {
        return Task.FromResult(ErrorJson("You do not have permission to perform the selected operation."));
    }
}

/// <summary>
/// Base class of the plugins' controllers.
/// </summary>
public abstract class BasePluginController : BaseController
{
}

/// <summary>
/// Sets the bool action parameter <see cref="ActionParameterName"/> to whether the posted form
/// contains the key <see cref="FormKeyName"/> (e.g. the name of the submit button pressed).
/// </summary>
public class ParameterBasedOnFormNameAttribute : ActionFilterAttribute
{
    public ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName)
    {
        FormKeyName = formKeyName;
        ActionParameterName = actionParameterName;
    }

    public string FormKeyName { get; }

    public string ActionParameterName { get; }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var request = context.HttpContext.Request;
        context.ActionArguments[ActionParameterName] = request.HasFormContentType
            && request.Form.Keys.Any(key => string.Equals(key, FormKeyName, StringComparison.OrdinalIgnoreCase));
    }
}

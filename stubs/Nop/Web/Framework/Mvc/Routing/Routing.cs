// Stand-in for nopCommerce's Nop.Web.Framework: the route provider contract and its base class.
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Mvc.Routing;

/// <summary>
/// Registers routes.
/// </summary>
public interface IRouteProvider
{
    void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);

    /// <summary>
    /// Gets the priority; providers with a higher priority register their routes first.
    /// </summary>
    int Priority { get; }
}

/// <summary>
/// Base class of route providers.
/// </summary>
public abstract class BaseRouteProvider
{
}

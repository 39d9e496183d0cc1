// Stand-in for nopCommerce's Nop.Web.Framework: the event published when the admin menu is built.
using Nop.Web.Framework.Menu;

namespace Nop.Web.Framework.Events;

/// <summary>
/// Base of the events published when a menu is built; consumers add items to the root.
/// </summary>
public abstract class BaseMenuItemCreatedEvent
{
    protected BaseMenuItemCreatedEvent(AdminMenuItem rootMenuItem)
    {
        RootMenuItem = rootMenuItem ?? throw new ArgumentNullException(nameof(rootMenuItem));
    }

    /// <summary>
    /// Gets the root menu item.
    /// </summary>
    public AdminMenuItem RootMenuItem { get; }

    /// <summary>
    /// Gets the URL of an admin controller action.
    /// </summary>
    public virtual string GetMenuItemUrl(string controllerName, string actionName)
    {
        return $"/{AreaNames.ADMIN}/{controllerName}/{actionName}";
    }
}

/// <summary>
/// Published when the admin menu is built.
/// </summary>
public class AdminMenuCreatedEvent : BaseMenuItemCreatedEvent
{
    public AdminMenuCreatedEvent(AdminMenuItem rootMenuItem) : base(rootMenuItem)
    {
    }
}

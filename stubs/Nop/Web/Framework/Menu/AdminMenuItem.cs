// Stand-in for nopCommerce's Nop.Web.Framework: an item of the admin menu.
namespace Nop.Web.Framework.Menu;

public class AdminMenuItem
{
    /// <summary>
    /// Gets or sets the unique system name of the item.
    /// </summary>
    public string SystemName { get; set; }

    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the URL the item links to; null for a group.
    /// </summary>
    public string Url { get; set; }

    public bool Visible { get; set; }

    /// <summary>
    /// Gets or sets the CSS class of the item's icon.
    /// </summary>
    public string IconClass { get; set; }

    /// <summary>
    /// Gets or sets the permissions that show the item; the customer needs any one of them.
    /// </summary>
    public IList<string> PermissionNames { get; set; } = new List<string>();

    public IList<AdminMenuItem> ChildNodes { get; set; } = new List<AdminMenuItem>();
}

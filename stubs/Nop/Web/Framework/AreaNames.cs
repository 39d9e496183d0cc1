// Stand-in for nopCommerce's Nop.Web.Framework: the MVC area names.
namespace Nop.Web.Framework;

public static class AreaNames
{
    public const string ADMIN = "Admin";
}

// Stand-in for nopCommerce's Nop.Web.Framework and Nop.Web: the namespaces the plugin imports without using a type from them.
namespace Nop.Web.Framework.Mvc
{
    internal static class NamespaceMarker
    {
    }
}

namespace Nop.Web.Infrastructure
{
    internal static class NamespaceMarker
    {
    }
}

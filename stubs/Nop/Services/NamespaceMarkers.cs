// Stand-in for nopCommerce's Nop.Services: the namespaces the plugin imports without using a type from them.
namespace Nop.Services.Common
{
    internal static class NamespaceMarker
    {
    }
}

namespace Nop.Services.Catalog
{
    internal static class NamespaceMarker
    {
    }
}

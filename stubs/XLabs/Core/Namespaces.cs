// Stand-in for namespaces of XLabs (and MvvmHelpers) that the app imports without using a type from them.
namespace XLabs.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace XLabs.Platform.Device
{
    internal static class NamespaceMarker
    {
    }
}

namespace MvvmHelpers
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for the Unity engine: namespaces the scripts import but use nothing from.
// A namespace exists in a compiled assembly only if it holds a type, so each holds a private-use marker.
namespace UnityEngine.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Purchasing
{
    internal static class NamespaceMarker
    {
    }
}

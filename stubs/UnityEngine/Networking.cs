// Stand-in for UnityEngine.Networking: the game only names the namespace (framework/base.cs has the using), so it holds one internal marker type (a namespace with no type does not reach other assemblies).
namespace UnityEngine.Networking
{
    internal static class NamespaceMarker
    {
    }
}

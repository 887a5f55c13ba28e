// Stand-in for UnityEngine.Networking: the code only names the namespace in a using directive.
namespace UnityEngine.Networking { internal static class NamespaceMarker { } }

// UnityEngine.Assertions and UnityEngine.Networking: the game imports them and uses nothing from them,
// so each holds one empty type to make the namespace exist.
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
namespace UnityEngine.Networking { internal static class NamespaceMarker { } }

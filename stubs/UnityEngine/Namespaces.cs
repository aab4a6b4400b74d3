// Namespaces the game imports and uses nothing from (UnityEngine.Assertions, UnityEngine.Networking,
// UnityEngine.Animations, UnityEngine.Audio, UnityEngine.SceneManagement, HighlightPlus, TMPro), so each holds
// one empty type to make the namespace exist.
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
namespace UnityEngine.Networking { internal static class NamespaceMarker { } }
namespace UnityEngine.Animations { internal static class NamespaceMarker { } }
namespace UnityEngine.Audio { internal static class NamespaceMarker { } }
namespace UnityEngine.SceneManagement { internal static class NamespaceMarker { } }
namespace HighlightPlus { internal static class NamespaceMarker { } }
namespace TMPro { internal static class NamespaceMarker { } }

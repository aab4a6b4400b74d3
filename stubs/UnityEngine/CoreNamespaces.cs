// Unity.Collections, Unity.Profiling and UnityEngine.Profiling: the game imports them and uses nothing
// from them, so each holds one empty type to make the namespace exist.
// UnityEngine.Analytics: the game imports the static members of IAnalytic and uses none.
namespace Unity.Collections { internal static class NamespaceMarker { } }
namespace Unity.Profiling { internal static class NamespaceMarker { } }
namespace UnityEngine.Profiling { internal static class NamespaceMarker { } }
namespace UnityEngine.Analytics { public interface IAnalytic { } }

// Stand-in for Unity: engine namespaces that the scripts import without using any of their members
// (a namespace exists in an assembly only through a type, so each holds one internal marker).
namespace UnityEngineInternal { internal static class NamespaceMarker { } }
namespace UnityEngine.Playables { internal static class NamespaceMarker { } }
namespace UnityEngine.ParticleSystemJobs { internal static class NamespaceMarker { } }

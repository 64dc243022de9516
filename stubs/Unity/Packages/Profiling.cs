// Stand-in for Unity's profiling APIs (UnityEngine.Profiling, Unity.Profiling). The game only names the
// namespaces in `using` lines, so each holds one empty marker type for the `using` to compile.
namespace UnityEngine.Profiling
{
    /// <summary>
    /// Empty here; Unity's Profiler has BeginSample and EndSample.
    /// </summary>
    public static class Profiler { }
}

namespace Unity.Profiling
{
    public struct ProfilerMarker { }
}

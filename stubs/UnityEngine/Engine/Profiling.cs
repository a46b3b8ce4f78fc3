// Stand-in for Unity's Unity.Profiling.ProfilerMarker (not the engine): a named marker with Begin/End/Auto scopes.
using System;

namespace Unity.Profiling
{
    public readonly struct ProfilerMarker
    {
        public readonly string name;

        public ProfilerMarker(string name) { this.name = name; }

        // Samples go to Unity's Profiler window, which is not here, so Begin and End record nothing.
        public void Begin() { }
        public void End() { }

        public AutoScope Auto()
        {
            Begin();
            return new AutoScope(this);
        }

        public readonly struct AutoScope : IDisposable
        {
            private readonly ProfilerMarker marker;
            internal AutoScope(ProfilerMarker marker) { this.marker = marker; }
            public void Dispose() => marker.End();
        }
    }
}

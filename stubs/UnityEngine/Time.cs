// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>The frame clock, advanced by EngineLoop.</summary>
    public static class Time
    {
        static readonly double startOffset = (System.DateTime.Now - Process.GetCurrentProcess().StartTime).TotalSeconds;
        static readonly Stopwatch sinceFirstUse = Stopwatch.StartNew();
        static double scaledTime;
        static double unscaledTimeValue;
        static float scaledDelta;
        static float unscaledDelta;
        static int frames;
        static float scale = 1f;

        /// <summary>Scaled seconds since the clock started.</summary>
        public static float time
        {
            get { return (float)scaledTime; }
        }

        /// <summary>Scaled seconds of the last frame.</summary>
        public static float deltaTime
        {
            get { return scaledDelta; }
        }

        public static float unscaledTime
        {
            get { return (float)unscaledTimeValue; }
        }

        public static float unscaledDeltaTime
        {
            get { return unscaledDelta; }
        }

        /// <summary>Real seconds since the program started; not touched by EngineLoop.Reset.</summary>
        public static float realtimeSinceStartup
        {
            get { return (float)(startOffset + sinceFirstUse.Elapsed.TotalSeconds); }
        }

        /// <summary>Factor from unscaled to scaled time; 1 by default, never below 0.</summary>
        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        /// <summary>Number of frames run since the clock started.</summary>
        public static int frameCount
        {
            get { return frames; }
        }

        internal static double timeExact
        {
            get { return scaledTime; }
        }

        internal static void Advance(double unscaledSeconds)
        {
            frames++;
            unscaledDelta = (float)unscaledSeconds;
            unscaledTimeValue += unscaledSeconds;
            double scaledSeconds = unscaledSeconds * scale;
            scaledDelta = (float)scaledSeconds;
            scaledTime += scaledSeconds;
        }

        internal static void ResetClock()
        {
            frames = 0;
            scaledTime = 0;
            unscaledTimeValue = 0;
            scaledDelta = 0f;
            unscaledDelta = 0f;
            scale = 1f;
        }
    }
}

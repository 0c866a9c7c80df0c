// Stand-in for Unity: Time (simulated, a fixed step a frame; only realtimeSinceStartup is the wall clock, as in
// Unity, so start-up timing logs measure real work), Application, Screen, Debug and the attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static float step = 1f / 30f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Restarting the clock here makes realtimeSinceStartup count from the last reset of a run,
        /// whereas in Unity it counts from the application's start.
        /// </summary>
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0f; frameCount = 0; clock.Restart(); }
        internal static void Step()
        {
            frameCount++;
            unscaledDeltaTime = deltaTime = step;
            time += step; unscaledTime += step;
        }
    }

    public static class Application
    {
        // The player sets these folders before the start (see stubs/Player).
        public static string dataPath { get; internal set; } = Path.Combine(AppContext.BaseDirectory, "Cykel_Data");
        public static string persistentDataPath { get; internal set; } = Path.Combine(AppContext.BaseDirectory, "persistent");
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static void Quit() => Engine.quit = true;
    }

    /// <summary>
    /// A fixed size here; Unity reports the actual screen or window resolution.
    /// </summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    /// <summary>
    /// Unity's LogType also has Assert, between Error and Warning, so Warning, Log and Exception
    /// have lower numeric values here than in Unity.
    /// </summary>
    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        // Every line logged this run, and how many exceptions; the player reads both.
        internal static readonly List<(LogType type, string text)> lines = new List<(LogType, string)>();
        internal static int exceptions;
        internal static bool echo = true;       // also print to standard output
        internal static void Reset() { lines.Clear(); exceptions = 0; }
        static void Write(LogType t, string s)
        {
            lock (lines) { lines.Add((t, s)); if (t == LogType.Exception) exceptions++; }
            if (echo) Console.WriteLine(t == LogType.Log ? s : t + ": " + s);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.ToString());
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    // Inspector attributes: they change nothing in the player.
    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class DisallowMultipleComponent : Attribute { }
}

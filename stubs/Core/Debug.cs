// Stand-in for Unity (stubs/): Debug (prints to the console), Application, Time.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        static string Ctx(Object context) => context is null ? "" : " [" + context.name + "]";
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Console.WriteLine(message + Ctx(context));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => Console.WriteLine("Warning: " + message + Ctx(context));
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => Console.Error.WriteLine("Error: " + message + Ctx(context));
        public static void LogException(Exception exception) => EngineHost.LogException(exception);
        /// <summary>
        /// The context is dropped, unlike in the Log and LogError overloads here.
        /// </summary>
        public static void LogException(Exception exception, Object context) => EngineHost.LogException(exception);
    }

    public static class Application
    {
        /// <summary>
        /// Always true here, while in Unity it is false in edit mode.
        /// </summary>
        public static bool isPlaying => true;

        /// <summary>UNITY_PERSISTENT_DATA_PATH, else a folder under the temp dir; created on demand.</summary>
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static void Quit() => EngineHost.Quit();
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This moves only when Advance runs, while Unity's value follows wall-clock time even
        /// within a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
            frameCount++;
        }

        internal static void ResetTime()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}

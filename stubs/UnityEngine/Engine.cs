// Stand-in for the Unity engine (not the engine): Application, Debug, Input, Time and Mathf.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The app package folder; the host sets it.</summary>
        public static string dataPath { get; set; }

        /// <summary>The app's writable data folder; the host sets it.</summary>
        public static string persistentDataPath { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public enum KeyCode
    {
        Space, T, C
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Player.current == key;
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Mathf
    {
        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }
    }
}

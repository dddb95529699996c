// Stand-in for the Unity engine (not Unity's code): time, log, random numbers, and the
// platform and device values that CarPhy reads. No device here: Handheld counts its calls.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    public static class Random
    {
        static readonly System.Random sRandom = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so max is never returned, whereas Unity's float Range can
        /// return max.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (float)sRandom.NextDouble() * (max - min);
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        Android,
        LinuxPlayer,
    }

    public enum QualityLevel
    {
        Fastest,
        Fast,
        Simple,
    }

    public static class Application
    {
        public static RuntimePlatform platform = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
                                               : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer
                                               : RuntimePlatform.LinuxPlayer;
    }

    public static class SystemInfo
    {
        public static int processorCount = Environment.ProcessorCount;
    }

    public static class Handheld
    {
        public static int VibrateCount;

        public static void Vibrate()
        {
            VibrateCount++;
        }
    }
}

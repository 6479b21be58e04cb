// Stand-in for the Unity engine's static services: Time (the host's frame clock), Debug (console
// with the level), Application, Random (seedable) and ScriptableObject.
using System;

namespace UnityEngine;

public static class Time
{
    /// <summary>Frames run since Host.Reset times the fixed step.</summary>
    public static float time { get; internal set; }

    public static float deltaTime => fixedDeltaTime;

    /// <summary>
    /// This is fixed at 0.02 and cannot be set, and deltaTime returns the same value, whereas
    /// Unity's deltaTime varies from frame to frame.
    /// </summary>
    public static float fixedDeltaTime => 0.02f;

    public static int frameCount { get; internal set; }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);

    public static void Log(object message, Object context) => Log(message);

    public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);

    public static void LogError(object message) => Console.WriteLine("[Error] " + message);

    public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));

    public static void LogException(Exception exception) => Console.WriteLine("[Exception] " + exception);
}

public static class Application
{
    public static bool isPlaying => true;
}

public static class Random
{
    private static System.Random s_Random = new System.Random(0);

    public static void InitState(int seed) => s_Random = new System.Random(seed);

    public static int Range(int minInclusive, int maxExclusive)
    {
        return maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
    }

    public static float Range(float minInclusive, float maxInclusive)
    {
        // NextDouble stays below 1, so max is never returned, unlike Unity, where it is inclusive.
        return minInclusive + (maxInclusive - minInclusive) * (float)s_Random.NextDouble();
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

// Part of the stand-in for the UnityEngine engine.
using System;

namespace UnityEngine
{
    // Log lines go to standard output; warnings and errors to standard error.
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }
}

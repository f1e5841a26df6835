// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;

namespace UnityEngine
{
    /// <summary>Writes to standard output, errors and warnings with a prefix, so the order is kept.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Write("", message);
        }

        public static void Log(object message, Object context)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("WARNING ", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("WARNING ", message);
        }

        public static void LogError(object message)
        {
            Write("ERROR ", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("ERROR ", message);
        }

        static void Write(string prefix, object message)
        {
            Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
    }
}

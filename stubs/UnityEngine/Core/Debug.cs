// Stand-in for UnityEngine.Debug: messages go to standard error; errors and exceptions are also kept in EngineLoop.Errors.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void Log(object message, Object context) => Log(message);

        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogWarning(object message, Object context) => LogWarning(message);

        public static void LogError(object message)
        {
            EngineLoop.Errors.Add(message?.ToString());
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context) => LogError(message);

        public static void LogException(Exception exception)
        {
            EngineLoop.Errors.Add(exception.ToString());
            Console.Error.WriteLine(exception);
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f)
        {
        }

    }
}

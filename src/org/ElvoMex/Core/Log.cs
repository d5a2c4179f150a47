/*
 * Thin wrapper over Unity's Debug log. Warnings go out as ordinary entries with a "Warning: "
 * prefix; only Error uses the error channel.
 */
using UnityEngine;

namespace org.ElvoMex.Core
{
    public static class Log
    {
        public static void Info(object message)
        {
            Debug.Log(message);
        }

        public static void Warn(object message)
        {
            Debug.Log("Warning: " + message);
        }

        public static void Error(object message)
        {
            Debug.LogError(message);
        }
    }
}

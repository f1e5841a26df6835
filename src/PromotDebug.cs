/*
 * Central logging for the promotion code, writing through Unity's Debug with the unscaled game
 * time appended to every message. Log calls print only after SetDebug(true), because the switch
 * starts off, while LogError and PrintMessage always print. The string constants are shared status
 * messages.
 */
using System;
using UnityEngine;

namespace PromotSystem
{

    public class PromotDebug
    {
        public const string WaitForLastOneRequest = "Wait For Last One Request";
        public const string HasDisablePromot = "Has Disable Promot";
        public const string HasReachTheEnd = "Has Reach The End";

        static bool _showDebugLog = false;
        public static bool showDebugLog
        {
            get { return _showDebugLog; }
        }
        public static void SetDebug(bool flag)
        {
            _showDebugLog = flag;
        }

        public static void Log(string message)
        {
            if (showDebugLog)
                Debug.Log(AppendTime(message));
        }
        public static void Log(string message, UnityEngine.Object context)
        {
            if (showDebugLog)
                Debug.Log(AppendTime(message), context);
        }
        public static void LogError(string message)
        {
            Debug.LogError(AppendTime(message));
        }
        public static void LogError(string message, UnityEngine.Object context)
        {
            Debug.LogError(AppendTime(message), context);
        }
        public static void PrintMessage(string message)
        {
            Debug.Log(AppendTime(message));
        }
        public static void PrintMessage(string message, UnityEngine.Object context)
        {
            Debug.Log(AppendTime(message), context);
        }
        /// <summary>
        /// Time.unscaledTime is seconds since startup and ignores timeScale, so "Has Reach The End"
        /// logged at 12.5 s reads "Has Reach The End -&gt; Time:12.5".
        /// </summary>
        public static string AppendTime(string message)
        {
            return message + " -> Time:" + Time.unscaledTime;
        }
    }
}

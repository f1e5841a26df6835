// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        IPhonePlayer,
        Android,
        LinuxPlayer,
        LinuxEditor
    }

    /// <summary>The running application; its values are set by the host.</summary>
    public static class Application
    {
        const string DefaultBundleIdentifier = "com.Company.ProductName";

        static readonly List<string> opened = new List<string>();

        /// <summary>False by default (a device build).</summary>
        public static bool isEditor { get; set; }

        /// <summary>Android by default.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        public static string bundleIdentifier { get; set; } = DefaultBundleIdentifier;

        /// <summary>Name of the current scene; starts as "Main".</summary>
        public static string loadedLevelName { get; private set; } = "Main";

        /// <summary>The last link given to OpenURL, or null.</summary>
        public static string lastOpenedURL { get; set; }

        /// <summary>Every link given to OpenURL, oldest first.</summary>
        public static List<string> openedURLs
        {
            get { return opened; }
        }

        /// <summary>Only changes loadedLevelName: no scene is unloaded or loaded.</summary>
        public static void LoadLevel(string name)
        {
            loadedLevelName = name;
        }

        /// <summary>Prints "OpenURL: url" and records the link.</summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
            lastOpenedURL = url;
            opened.Add(url);
        }

        internal static void ResetDefaults()
        {
            isEditor = false;
            platform = RuntimePlatform.Android;
            bundleIdentifier = DefaultBundleIdentifier;
            loadedLevelName = "Main";
            lastOpenedURL = null;
            opened.Clear();
        }
    }

    public static class SystemInfo
    {
        static readonly string deviceId = Guid.NewGuid().ToString("N");

        /// <summary>Made once a run.</summary>
        public static string deviceUniqueIdentifier
        {
            get { return deviceId; }
        }
    }
}

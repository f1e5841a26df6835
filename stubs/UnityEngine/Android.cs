// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A device stand-in for a Java object. Off Android (or in the editor) the constructors throw,
    /// as the engine does. On Android it knows only the path the project uses:
    /// UnityPlayer.currentActivity → getPackageManager() → getLaunchIntentForPackage(name), which
    /// gives an object only for a package in installedPackages.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        const string UnityPlayerClass = "com.unity3d.player.UnityPlayer";
        const string ActivityClass = "android.app.Activity";
        const string PackageManagerClass = "android.content.pm.PackageManager";
        const string IntentClass = "android.content.Intent";

        /// <summary>Packages installed on the simulated device; filled by the host.</summary>
        public static HashSet<string> installedPackages = new HashSet<string>();

        readonly string className;

        public AndroidJavaObject(string className, params object[] args) : this(className, true)
        {
        }

        internal AndroidJavaObject(string className, bool checkDevice)
        {
            if (checkDevice && (Application.isEditor || Application.platform != RuntimePlatform.Android))
            {
                throw new Exception("Java objects are only available on an Android device (" + className + ")");
            }
            this.className = className;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            if (className == ActivityClass && methodName == "getPackageManager")
            {
                return (T)(object)new AndroidJavaObject(PackageManagerClass, false);
            }
            if (className == PackageManagerClass && methodName == "getLaunchIntentForPackage" && args != null && args.Length == 1)
            {
                string package = args[0] as string;
                bool installed = package != null && installedPackages != null && installedPackages.Contains(package);
                return (T)(object)(installed ? new AndroidJavaObject(IntentClass, false) : null);
            }
            throw new Exception("java.lang.NoSuchMethodError: " + className + "." + methodName + " is not known to this stand-in");
        }

        public T GetStatic<T>(string fieldName)
        {
            if (className == UnityPlayerClass && fieldName == "currentActivity")
            {
                return (T)(object)new AndroidJavaObject(ActivityClass, false);
            }
            throw new Exception("java.lang.NoSuchFieldError: " + className + "." + fieldName + " is not known to this stand-in");
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A Java class, for its static members.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true)
        {
        }
    }
}

// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and converts
    /// to false, although the C# reference is still there.
    /// </summary>
    public class Object
    {
        string objectName = "";

        /// <summary>Set when a Destroy has taken effect (at the end of the frame).</summary>
        internal bool isDestroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object other)
        {
            if (other == null || other is Object)
            {
                return this == (Object)other;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.isDestroyed;
        }

        /// <summary>
        /// Copies a GameObject with its whole hierarchy, or the GameObject of a component (then the
        /// matching component of the copy is returned). The copy is a live root, active as the
        /// original's activeSelf; its behaviours get Awake and OnEnable once it is fully built.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null)
            {
                sourceObject = sourceComponent.gameObject;
            }
            if (sourceObject == null)
            {
                throw new ArgumentException("Only a GameObject or a Component can be instantiated here: " + original.GetType().FullName);
            }

            GameObject copy = GameObject.CloneHierarchy(sourceObject);
            if (sourceComponent != null)
            {
                return copy.components[ReferenceLists.IndexOf(sourceObject.components, sourceComponent)];
            }
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        /// <summary>
        /// Takes effect at the end of the current frame (or of the next frame when called between
        /// frames). A GameObject takes its children and components with it.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj);
        }

        /// <summary>Scenes are never unloaded by this stand-in, so this only accepts the call.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>The first live object of that type on an active GameObject; prefab assets are not searched.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return EngineLoop.FindObjectOfType(typeof(T)) as T;
        }
    }

    /// <summary>List helpers that compare by reference, since a destroyed Object equals null.</summary>
    internal static class ReferenceLists
    {
        internal static int IndexOf<T>(List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (ReferenceEquals(list[i], item))
                {
                    return i;
                }
            }
            return -1;
        }

        internal static void Remove<T>(List<T> list, T item) where T : class
        {
            int index = IndexOf(list, item);
            if (index >= 0)
            {
                list.RemoveAt(index);
            }
        }
    }
}

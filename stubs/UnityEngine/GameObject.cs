// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An object of the scene (or of a prefab asset built by Resources.Load): a name, an active
    /// flag and a list of components, the first of which is always its Transform.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        /// <summary>True for scene objects; false for prefab assets, which get no messages.</summary>
        internal readonly bool inScene;

        bool activeSelfFlag = true;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            Transform t = new Transform();
            t.gameObject = this;
            components.Add(t);
            if (inScene)
            {
                EngineLoop.RegisterObject(this);
            }
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return activeSelfFlag && (ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            activeSelfFlag = value;
            EngineLoop.SyncHierarchy(this);
        }

        /// <summary>Sets the flag without sending any message (while building or copying).</summary>
        internal void SetActiveSelfSilently(bool value)
        {
            activeSelfFlag = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Adding a RectTransform replaces the plain Transform in place. On a live active object
        /// a behaviour gets Awake and OnEnable before this returns.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component type that can be added");
                return null;
            }
            if (componentType == typeof(Transform))
            {
                return transform;
            }
            if (componentType == typeof(RectTransform))
            {
                return EnsureRectTransform();
            }
            Component added = CreateComponent(componentType);
            MonoBehaviour behaviour = added as MonoBehaviour;
            if (behaviour != null)
            {
                behaviour.SyncActivation();
            }
            return added;
        }

        /// <summary>Constructs and attaches a component without sending any message.</summary>
        internal Component CreateComponent(Type componentType)
        {
            Component added = (Component)Activator.CreateInstance(componentType, true);
            added.gameObject = this;
            components.Add(added);
            Serialization.FillNulls(added);
            MonoBehaviour behaviour = added as MonoBehaviour;
            if (behaviour != null && inScene)
            {
                EngineLoop.RegisterBehaviour(behaviour);
            }
            return added;
        }

        /// <summary>Swaps the plain Transform for a RectTransform, keeping parent, children and scale.</summary>
        internal RectTransform EnsureRectTransform()
        {
            Transform old = transform;
            RectTransform rectTransform = old as RectTransform;
            if (rectTransform != null)
            {
                return rectTransform;
            }
            rectTransform = new RectTransform();
            rectTransform.gameObject = this;
            old.MoveRelationsTo(rectTransform);
            components[0] = rectTransform;
            old.isDestroyed = true;
            return rectTransform;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            for (int i = 0; i < components.Count; i++)
            {
                if (type.IsInstanceOfType(components[i]))
                {
                    return components[i];
                }
            }
            return null;
        }

        /// <summary>Searches this object, then its parents; active or not.</summary>
        public T GetComponentInParent<T>()
        {
            // The walk checks every object from this one up to the root, active or not, so it also
            // returns a component from an inactive parent or from this object while it is
            // inactive. In this stub that is unlike Unity, whose GetComponentInParent without
            // includeInactive returns only components on active objects.
            for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
            {
                Component found = t.gameObject.GetComponent(typeof(T));
                if (found != null)
                {
                    return (T)(object)found;
                }
            }
            return default(T);
        }

        /// <summary>Searches this object, then its children depth first, skipping inactive objects.</summary>
        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in Subtree(includeInactive))
            {
                Component found = go.GetComponent(typeof(T));
                if (found != null)
                {
                    return (T)(object)found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Subtree(includeInactive))
            {
                foreach (Component c in go.components)
                {
                    if (c is T)
                    {
                        found.Add((T)(object)c);
                    }
                }
            }
            return found.ToArray();
        }

        /// <summary>This object and its descendants, parents before children.</summary>
        internal List<GameObject> Subtree(bool includeInactive)
        {
            List<GameObject> result = new List<GameObject>();
            if (includeInactive || activeInHierarchy)
            {
                CollectSubtree(this, includeInactive, result);
            }
            return result;
        }

        static void CollectSubtree(GameObject go, bool includeInactive, List<GameObject> result)
        {
            result.Add(go);
            foreach (Transform child in go.transform.children)
            {
                if (includeInactive || child.gameObject.activeSelf)
                {
                    CollectSubtree(child.gameObject, includeInactive, result);
                }
            }
        }

        /// <summary>
        /// Builds a live copy of the hierarchy, copies every serialized field with references into
        /// the hierarchy pointing at the copies, then sends Awake/OnEnable.
        /// </summary>
        internal static GameObject CloneHierarchy(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component[]> pairs = new List<Component[]>();
            GameObject root = CloneNode(original, null, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (Component[] pair in pairs)
            {
                Serialization.CopyFields(pair[0], pair[1], map);
                Behaviour sourceBehaviour = pair[0] as Behaviour;
                if (sourceBehaviour != null)
                {
                    ((Behaviour)pair[1]).SetEnabledSilently(sourceBehaviour.enabled);
                }
            }
            EngineLoop.SyncHierarchy(root);
            return root;
        }

        static GameObject CloneNode(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component[]> pairs)
        {
            GameObject copy = new GameObject(source.name, true);
            copy.activeSelfFlag = source.activeSelfFlag;
            map[source] = copy;
            if (source.transform is RectTransform)
            {
                copy.EnsureRectTransform();
            }
            source.transform.CopyLayoutTo(copy.transform);
            map[source.transform] = copy.transform;
            if (!ReferenceEquals(parent, null))
            {
                copy.transform.Attach(parent);
            }
            for (int i = 1; i < source.components.Count; i++)
            {
                Component sourceComponent = source.components[i];
                Component copyComponent = copy.CreateComponent(sourceComponent.GetType());
                map[sourceComponent] = copyComponent;
                pairs.Add(new Component[] { sourceComponent, copyComponent });
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                CloneNode(child.gameObject, copy.transform, map, pairs);
            }
            return copy;
        }
    }
}

// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A part attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
            internal set { owner = value; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        /// <summary>The name of the GameObject.</summary>
        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }
    }

    /// <summary>A component that can be switched on and off.</summary>
    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                OnEnabledChanged();
            }
        }

        internal void SetEnabledSilently(bool value)
        {
            enabledFlag = value;
        }

        internal virtual void OnEnabledChanged()
        {
        }
    }

    /// <summary>
    /// A scripted behaviour. It gets the messages Awake, OnEnable, Start, Update and OnDisable
    /// (methods of those names without parameters, of any visibility, on its class or a base
    /// class) and runs coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awakeSent;
        internal bool startSent;
        /// <summary>True between an OnEnable and the next OnDisable.</summary>
        internal bool runningEnabled;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs the routine at once up to its first yield. Returns null (and logs) when the
        /// GameObject is not active in a live hierarchy.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null");
                return null;
            }
            if (isDestroyed || !gameObject.inScene || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            EngineLoop.RegisterCoroutine(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        /// <summary>Stops every coroutine of this behaviour; each routine is disposed so its finally blocks run.</summary>
        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                coroutine.Stop();
            }
        }

        internal override void OnEnabledChanged()
        {
            SyncActivation();
        }

        /// <summary>
        /// Brings the messages in line with the current state: Awake once the GameObject is active
        /// in the hierarchy, OnEnable / OnDisable when "enabled and active" changes, and the
        /// coroutines stop when the GameObject becomes inactive.
        /// </summary>
        internal void SyncActivation()
        {
            if (isDestroyed || !gameObject.inScene)
            {
                return;
            }
            if (!awakeSent && gameObject.activeInHierarchy)
            {
                awakeSent = true;
                EngineLoop.SendMessage(this, "Awake");
            }
            bool shouldRun = !isDestroyed && enabled && gameObject.activeInHierarchy;
            if (shouldRun && !runningEnabled)
            {
                runningEnabled = true;
                EngineLoop.SendMessage(this, "OnEnable");
            }
            else if (!shouldRun && runningEnabled)
            {
                runningEnabled = false;
                EngineLoop.SendMessage(this, "OnDisable");
            }
            if (!gameObject.activeInHierarchy)
            {
                StopAllCoroutines();
            }
        }
    }
}

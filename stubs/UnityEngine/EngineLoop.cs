// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The engine's own frame loop, driven by the host (not an engine API). A frame: the clock
    /// advances, new behaviours get Start, active behaviours get Update, coroutines whose wait is
    /// over resume, coroutines waiting for the end of the frame resume, then Destroys take effect.
    /// </summary>
    public static class EngineLoop
    {
        enum Step
        {
            Idle,
            Start,
            Update,
            Coroutines,
            EndOfFrame,
            Destroy
        }

        static readonly List<GameObject> liveObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> messageCache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        static Step step = Step.Idle;
        static long lastFrameTimestamp = Stopwatch.GetTimestamp();

        /// <summary>Runs one frame; the clock advances by the real time since the last frame.</summary>
        public static void Frame()
        {
            long now = Stopwatch.GetTimestamp();
            double seconds = (now - lastFrameTimestamp) / (double)Stopwatch.Frequency;
            RunFrame(seconds);
        }

        /// <summary>Runs one frame; the clock advances by exactly that many (unscaled) seconds.</summary>
        public static void Frame(float seconds)
        {
            RunFrame(seconds);
        }

        /// <summary>Runs frames for that much real time (at least one), sleeping a few milliseconds between them.</summary>
        public static void Run(float seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Thread.Sleep(5);
                Frame();
            }
            while (watch.Elapsed.TotalSeconds < seconds);
        }

        /// <summary>
        /// Destroys every live object at once (with OnDisable), stops all coroutines, sets the
        /// clock back to 0 and the host-set statics (Application, Screen, Input, Time.timeScale,
        /// installed packages, loaded prefabs) back to their defaults. For tests.
        /// </summary>
        public static void Reset()
        {
            if (step != Step.Idle)
            {
                throw new InvalidOperationException("EngineLoop.Reset cannot run inside a frame");
            }
            foreach (GameObject go in liveObjects.ToArray())
            {
                if (ReferenceEquals(go.transform.parent, null))
                {
                    pendingDestroys.Add(go);
                }
            }
            ApplyDestroys();
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                coroutine.Stop();
            }
            coroutines.Clear();
            liveObjects.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            Time.ResetClock();
            lastFrameTimestamp = Stopwatch.GetTimestamp();
            Application.ResetDefaults();
            Screen.ResetDefaults();
            Input.deviceOrientation = DeviceOrientation.Portrait;
            if (AndroidJavaObject.installedPackages == null)
            {
                AndroidJavaObject.installedPackages = new HashSet<string>();
            }
            AndroidJavaObject.installedPackages.Clear();
            Resources.ClearCache();
        }

        /// <summary>True inside a frame before its end-of-frame step.</summary>
        internal static bool BeforeEndOfFrame
        {
            get { return step != Step.Idle && step < Step.EndOfFrame; }
        }

        static void RunFrame(double seconds)
        {
            if (step != Step.Idle)
            {
                throw new InvalidOperationException("EngineLoop.Frame cannot run inside a frame");
            }
            lastFrameTimestamp = Stopwatch.GetTimestamp();
            try
            {
                Time.Advance(Math.Max(0.0, seconds));

                step = Step.Start;
                MonoBehaviour[] current = behaviours.ToArray();
                foreach (MonoBehaviour behaviour in current)
                {
                    if (!behaviour.isDestroyed && behaviour.runningEnabled && !behaviour.startSent)
                    {
                        behaviour.startSent = true;
                        SendMessage(behaviour, "Start");
                    }
                }

                step = Step.Update;
                foreach (MonoBehaviour behaviour in current)
                {
                    if (!behaviour.isDestroyed && behaviour.runningEnabled && behaviour.startSent)
                    {
                        SendMessage(behaviour, "Update");
                    }
                }

                step = Step.Coroutines;
                coroutines.RemoveAll(c => c.finished);
                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    if (coroutine.ReadyInFrame())
                    {
                        coroutine.Resume();
                    }
                }

                step = Step.EndOfFrame;
                foreach (Coroutine coroutine in coroutines.ToArray())
                {
                    if (coroutine.ReadyAtEndOfFrame())
                    {
                        coroutine.Resume();
                    }
                }

                // Destroys take effect only after the end-of-frame coroutines have resumed, so
                // those coroutines still see objects destroyed earlier in the frame. Unity
                // destroys them after the Update loop and before rendering, so its end-of-frame
                // coroutines see them already gone.
                step = Step.Destroy;
                ApplyDestroys();
            }
            finally
            {
                step = Step.Idle;
            }
        }

        internal static void RegisterObject(GameObject go)
        {
            liveObjects.Add(go);
        }

        internal static void RegisterBehaviour(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }

        internal static void RegisterCoroutine(Coroutine coroutine)
        {
            coroutines.Add(coroutine);
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (ReferenceLists.IndexOf(pendingDestroys, obj) < 0)
            {
                pendingDestroys.Add(obj);
            }
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in liveObjects)
            {
                if (go.isDestroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    return go;
                }
                Component found = go.GetComponent(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Brings the messages of every behaviour in this live hierarchy in line with its state.</summary>
        internal static void SyncHierarchy(GameObject root)
        {
            if (!root.inScene || root.isDestroyed)
            {
                return;
            }
            foreach (GameObject go in root.Subtree(true))
            {
                foreach (Component component in go.components.ToArray())
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null)
                    {
                        behaviour.SyncActivation();
                    }
                }
            }
        }

        /// <summary>Calls the parameterless method of that name, if the behaviour has one; an exception is logged.</summary>
        internal static void SendMessage(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = messageCache.GetOrAdd((behaviour.GetType(), message), key => FindMessage(key.Item1, key.Item2));
            if (method == null)
            {
                return;
            }
            try
            {
                // Any message method that returns an IEnumerator is started as a coroutine here,
                // Awake and Update included; Unity runs only some messages, such as Start, as
                // coroutines and does not do so for Awake or Update.
                object result = method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
                System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
                if (routine != null)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(message + " of " + behaviour.GetType().Name + " on '" + behaviour.name + "' failed: " + e);
            }
        }

        static MethodInfo FindMessage(Type type, string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>Makes the scheduled Destroys take effect, including those that an OnDisable asks for meanwhile.</summary>
        static void ApplyDestroys()
        {
            for (int i = 0; i < pendingDestroys.Count; i++)
            {
                DestroyNow(pendingDestroys[i]);
            }
            pendingDestroys.Clear();
        }

        static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> subtree = go.Subtree(true);
                foreach (GameObject member in subtree)
                {
                    foreach (Component component in member.components.ToArray())
                    {
                        if (component is MonoBehaviour behaviour)
                        {
                            StopBehaviour(behaviour);
                        }
                    }
                }
                go.transform.Attach(null);
                foreach (GameObject member in subtree)
                {
                    foreach (Component component in member.components)
                    {
                        component.isDestroyed = true;
                        if (component is MonoBehaviour behaviour)
                        {
                            ReferenceLists.Remove(behaviours, behaviour);
                        }
                    }
                    member.isDestroyed = true;
                    ReferenceLists.Remove(liveObjects, member);
                }
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform of '" + obj.name + "' is not allowed; destroy the GameObject instead.");
                return;
            }
            if (obj is Component single)
            {
                ReferenceLists.Remove(single.gameObject.components, single);
                if (single is MonoBehaviour behaviour)
                {
                    StopBehaviour(behaviour);
                    ReferenceLists.Remove(behaviours, behaviour);
                }
            }
            obj.isDestroyed = true;
        }

        static void StopBehaviour(MonoBehaviour behaviour)
        {
            if (behaviour.runningEnabled)
            {
                behaviour.runningEnabled = false;
                SendMessage(behaviour, "OnDisable");
            }
            behaviour.StopAllCoroutines();
        }
    }
}

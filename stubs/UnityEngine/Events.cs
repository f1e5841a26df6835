// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A call kept with the event's serialized data (from a prefab): a target and a public method name.</summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    /// <summary>
    /// An event with persistent calls (serialized, so Instantiate copies them and points their
    /// targets at the copies) and runtime listeners (not serialized). Invoke runs the persistent
    /// calls first, then the listeners.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        List<PersistentCall> persistentCalls = new List<PersistentCall>();

        [NonSerialized]
        internal List<Delegate> listeners = new List<Delegate>();

        internal void AddPersistentCall(Object target, string methodName)
        {
            PersistentCall call = new PersistentCall();
            call.target = target;
            call.methodName = methodName;
            persistentCalls.Add(call);
        }

        /// <summary>
        /// Calls each live target's public method by name: with the argument when the method takes
        /// one parameter of the argument's type, otherwise without arguments.
        /// </summary>
        internal void InvokePersistentCalls(Type argumentType, object argument)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                MethodInfo method = null;
                object[] arguments = null;
                if (argumentType != null)
                {
                    method = FindPublicMethod(call.target.GetType(), call.methodName, argumentType);
                    arguments = new object[] { argument };
                }
                if (method == null)
                {
                    method = FindPublicMethod(call.target.GetType(), call.methodName, null);
                    arguments = null;
                }
                if (method == null)
                {
                    Debug.LogError("Event: " + call.target.GetType().Name + " has no public method " + call.methodName + " to call");
                    continue;
                }
                method.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
        }

        /// <summary>A public instance method of that name with no parameters, or with one that takes the argument type.</summary>
        internal static MethodInfo FindPublicMethod(Type type, string name, Type argumentType)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (method.Name != name || method.ContainsGenericParameters)
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                if (argumentType == null ? parameters.Length == 0 : parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(argumentType))
                {
                    return method;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void Invoke()
        {
            InvokePersistentCalls(null, null);
            foreach (Delegate listener in listeners.ToArray())
            {
                ((UnityAction)listener)();
            }
        }
    }

    /// <summary>An event with one argument; a class of the project derives from it to name the argument type.</summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls(typeof(T0), arg0);
            foreach (Delegate listener in listeners.ToArray())
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }
}

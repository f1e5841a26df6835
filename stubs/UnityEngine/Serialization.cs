// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Which fields the engine keeps in a component or a [Serializable] class, and how they are
    /// copied. A field is serialized when it is public or marked [SerializeField], is not static,
    /// readonly, const or [NonSerialized], and its type is a value type, a string, an engine
    /// Object, a [Serializable] class (or an event), or a list or array of those.
    /// </summary>
    internal static class Serialization
    {
        enum Kind
        {
            Skip,
            Plain,
            ObjectReference,
            List,
            Array,
            SerializableClass
        }

        /// <summary>Nesting of [Serializable] classes deeper than this is left out, so a class holding itself ends.</summary>
        const int MaxDepth = 7;

        static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldsByType = new ConcurrentDictionary<Type, FieldInfo[]>();

        /// <summary>The serialized fields of the type and its base classes, most derived first.</summary>
        internal static FieldInfo[] GetFields(Type type)
        {
            return fieldsByType.GetOrAdd(type, FindFields);
        }

        /// <summary>The serialized field of that name, or null.</summary>
        internal static FieldInfo FindField(Type type, string name)
        {
            foreach (FieldInfo field in GetFields(type))
            {
                if (field.Name == name)
                {
                    return field;
                }
            }
            return null;
        }

        static FieldInfo[] FindFields(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            List<FieldInfo> result = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    if (Classify(field.FieldType) == Kind.Skip)
                    {
                        continue;
                    }
                    result.Add(field);
                }
            }
            return result.ToArray();
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
        }

        static Kind Classify(Type t)
        {
            // Every value type counts as Plain here, whereas Unity keeps a custom struct only when
            // it is marked [Serializable].
            if (t == typeof(string) || (t.IsValueType && !t.IsPointer && !t.IsByRefLike))
            {
                return Kind.Plain;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return Kind.ObjectReference;
            }
            if (t.IsArray)
            {
                // A list or array whose elements are themselves lists or arrays is kept here,
                // since only the element's own kind is checked, though Unity does not serialize
                // such nested containers.
                return t.GetArrayRank() == 1 && Classify(t.GetElementType()) != Kind.Skip ? Kind.Array : Kind.Skip;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Classify(t.GetGenericArguments()[0]) != Kind.Skip ? Kind.List : Kind.Skip;
            }
            return IsSerializableClass(t) ? Kind.SerializableClass : Kind.Skip;
        }

        /// <summary>A [Serializable] class of the project or the engine (events count too); not a system type.</summary>
        internal static bool IsSerializableClass(Type t)
        {
            if (!t.IsClass || t.IsAbstract || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            string space = t.Namespace ?? "";
            if (space == "System" || space.StartsWith("System.", StringComparison.Ordinal))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || typeof(UnityEventBase).IsAssignableFrom(t);
        }

        /// <summary>Creates an instance with its parameterless constructor (of any visibility), or without one.</summary>
        internal static object CreateInstance(Type t)
        {
            ConstructorInfo constructor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (constructor != null)
            {
                try
                {
                    return constructor.Invoke(null);
                }
                catch (Exception e)
                {
                    Debug.LogError("Creating " + t.FullName + " failed: " + (e.InnerException ?? e).Message);
                }
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>
        /// Copies every serialized field from source to target (same type). References to objects
        /// found in the map are replaced by their copies.
        /// </summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            CopyFields(source, target, map, 0);
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo field in GetFields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, map, depth));
            }
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            switch (Classify(type))
            {
                case Kind.ObjectReference:
                    Object reference = value as Object;
                    Object copy;
                    if (!ReferenceEquals(reference, null) && map.TryGetValue(reference, out copy))
                    {
                        return copy;
                    }
                    return value;
                case Kind.List:
                    {
                        Type elementType = type.GetGenericArguments()[0];
                        IList result = (IList)Activator.CreateInstance(type);
                        if (value != null)
                        {
                            foreach (object element in (IList)value)
                            {
                                result.Add(CopyValue(element, elementType, map, depth));
                            }
                        }
                        return result;
                    }
                case Kind.Array:
                    {
                        Type elementType = type.GetElementType();
                        Array source = value as Array;
                        Array result = Array.CreateInstance(elementType, source == null ? 0 : source.Length);
                        for (int i = 0; i < result.Length; i++)
                        {
                            result.SetValue(CopyValue(source.GetValue(i), elementType, map, depth), i);
                        }
                        return result;
                    }
                case Kind.SerializableClass:
                    {
                        // Unity's serializer stops nesting at a depth of 10; this stub stops at
                        // MaxDepth, which is 7.
                        if (depth >= MaxDepth)
                        {
                            return null;
                        }
                        if (value == null)
                        {
                            return NewFilled(type, depth + 1);
                        }
                        // The copy keeps the value's own runtime type, whereas Unity's serializer,
                        // without [SerializeReference], rebuilds it as the field's declared type
                        // and drops the fields of a derived class.
                        object result = CreateInstance(value.GetType());
                        CopyFields(value, result, map, depth + 1);
                        return result;
                    }
                default:
                    return value;
            }
        }

        /// <summary>
        /// Gives every null serialized [Serializable]-class field (and null list or array, and null
        /// element of such lists) a new instance, as loading and copying do.
        /// </summary>
        internal static void FillNulls(object target)
        {
            FillNulls(target, 0);
        }

        static void FillNulls(object target, int depth)
        {
            foreach (FieldInfo field in GetFields(target.GetType()))
            {
                object value = field.GetValue(target);
                object filled = Fill(value, field.FieldType, depth);
                if (!ReferenceEquals(value, filled))
                {
                    field.SetValue(target, filled);
                }
            }
        }

        static object Fill(object value, Type type, int depth)
        {
            switch (Classify(type))
            {
                case Kind.List:
                    {
                        IList list = (IList)(value ?? Activator.CreateInstance(type));
                        Type elementType = type.GetGenericArguments()[0];
                        for (int i = 0; i < list.Count; i++)
                        {
                            list[i] = Fill(list[i], elementType, depth);
                        }
                        return list;
                    }
                case Kind.Array:
                    {
                        Type elementType = type.GetElementType();
                        Array array = (Array)(value ?? Array.CreateInstance(elementType, 0));
                        for (int i = 0; i < array.Length; i++)
                        {
                            array.SetValue(Fill(array.GetValue(i), elementType, depth), i);
                        }
                        return array;
                    }
                case Kind.SerializableClass:
                    if (depth >= MaxDepth)
                    {
                        return value;
                    }
                    if (value == null)
                    {
                        return NewFilled(type, depth + 1);
                    }
                    FillNulls(value, depth + 1);
                    return value;
                default:
                    return value;
            }
        }

        static object NewFilled(Type type, int depth)
        {
            object instance = CreateInstance(type);
            FillNulls(instance, depth);
            return instance;
        }
    }
}

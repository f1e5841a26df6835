// Stand-in for the game engine's API, written for this project: it renders nothing and lays nothing out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Loads prefab assets from the JSON files in the "Resources" folder beside the program
    /// (Resources/&lt;path&gt;.json). An asset is not live: it gets no messages and
    /// FindObjectOfType does not see it; Instantiate makes live copies of it.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        /// <summary>
        /// The prefab at that path (built once and kept). Null, with an error logged, when there is
        /// no such file or it cannot be read.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            // Only GameObject prefabs are built here, so a T that a GameObject is not, such as a
            // texture or a text asset, gives null, whereas Unity's Resources.Load loads any asset
            // type it finds at that path.
            return LoadPrefab(path) as T;
        }

        internal static void ClearCache()
        {
            loaded.Clear();
        }

        static GameObject LoadPrefab(string path)
        {
            GameObject prefab;
            if (loaded.TryGetValue(path, out prefab) && prefab != null)
            {
                return prefab;
            }
            // Unity loads assets packed into the build from Resources folders; this stub instead
            // reads a JSON file from disk the first time each path is asked for.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file))
            {
                // Unity's Resources.Load returns null for a missing asset without logging
                // anything; this stub also logs an error.
                Debug.LogError("Resources.Load: no prefab file " + file);
                return null;
            }
            try
            {
                prefab = PrefabReader.Read(File.ReadAllText(file), path);
            }
            catch (Exception e)
            {
                Debug.LogError("Resources.Load: cannot read " + file + ": " + e.Message);
                return null;
            }
            loaded[path] = prefab;
            return prefab;
        }
    }

    /// <summary>
    /// Builds a prefab asset from its JSON description in two passes: first every object and
    /// component, then every field, so that references can point anywhere in the prefab.
    /// </summary>
    internal sealed class PrefabReader
    {
        static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();
        static readonly HashSet<string> objectKeys = new HashSet<string> { "name", "active", "components", "children" };

        readonly string prefabName;
        readonly Dictionary<string, GameObject> objectsByPath = new Dictionary<string, GameObject>();
        readonly List<KeyValuePair<Component, JsonElement>> fieldsToSet = new List<KeyValuePair<Component, JsonElement>>();

        PrefabReader(string prefabName)
        {
            this.prefabName = prefabName;
        }

        internal static GameObject Read(string json, string prefabName)
        {
            JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (JsonDocument document = JsonDocument.Parse(json, options))
            {
                PrefabReader reader = new PrefabReader(prefabName);
                GameObject root = reader.BuildObject(document.RootElement, null, null);
                foreach (KeyValuePair<Component, JsonElement> entry in reader.fieldsToSet)
                {
                    foreach (JsonProperty property in entry.Value.EnumerateObject())
                    {
                        reader.SetMember(entry.Key, property.Name, property.Value);
                    }
                }
                foreach (KeyValuePair<Component, JsonElement> entry in reader.fieldsToSet)
                {
                    Serialization.FillNulls(entry.Key);
                }
                return root;
            }
        }

        GameObject BuildObject(JsonElement node, GameObject parent, string parentPath)
        {
            if (node.ValueKind != JsonValueKind.Object)
            {
                throw new FormatException("an object description must be a JSON object");
            }
            string name = node.TryGetProperty("name", out JsonElement nameValue) ? nameValue.GetString() : "GameObject";
            string path = parent == null ? "" : (parentPath == "" ? name : parentPath + "/" + name);
            foreach (JsonProperty property in node.EnumerateObject())
            {
                if (!objectKeys.Contains(property.Name))
                {
                    Error("unknown key '" + property.Name + "' on object '" + path + "'");
                }
            }

            GameObject go = new GameObject(name, false);
            if (parent != null)
            {
                go.transform.Attach(parent.transform);
            }
            if (node.TryGetProperty("active", out JsonElement active) && active.ValueKind == JsonValueKind.False)
            {
                go.SetActiveSelfSilently(false);
            }
            if (!objectsByPath.ContainsKey(path))
            {
                objectsByPath[path] = go;
            }

            if (node.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement entry in components.EnumerateArray())
                {
                    AddComponent(go, path, entry);
                }
            }
            if (node.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    BuildObject(child, go, path);
                }
            }
            return go;
        }

        void AddComponent(GameObject go, string path, JsonElement entry)
        {
            string typeName = entry.TryGetProperty("type", out JsonElement typeValue) ? typeValue.GetString() : null;
            Type type = typeName == null ? null : FindType(typeName);
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Error("unknown component type '" + typeName + "' on object '" + path + "'");
                return;
            }
            Component component;
            if (type == typeof(Transform))
            {
                component = go.transform;
            }
            else if (type == typeof(RectTransform))
            {
                component = go.EnsureRectTransform();
            }
            else
            {
                component = go.CreateComponent(type);
            }
            if (entry.TryGetProperty("fields", out JsonElement fields) && fields.ValueKind == JsonValueKind.Object)
            {
                fieldsToSet.Add(new KeyValuePair<Component, JsonElement>(component, fields));
            }
        }

        /// <summary>Sets a serialized field, or else a public settable property, of that name; logs when there is none.</summary>
        void SetMember(object target, string key, JsonElement value)
        {
            Type type = target.GetType();
            try
            {
                FieldInfo field = Serialization.FindField(type, key);
                if (field != null)
                {
                    field.SetValue(target, Convert(value, field.FieldType));
                    return;
                }
                // Unity's serialized data sets only fields, while this reader also sets a public
                // settable property of that name when no serialized field matches.
                PropertyInfo property = type.GetProperty(key, BindingFlags.Instance | BindingFlags.Public);
                if (property != null && property.SetMethod != null && property.SetMethod.IsPublic && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(target, Convert(value, property.PropertyType));
                    return;
                }
                Error("unknown field '" + key + "' on " + type.FullName);
            }
            catch (Exception e)
            {
                Error("field '" + key + "' on " + type.FullName + ": " + e.Message);
            }
        }

        object Convert(JsonElement value, Type type)
        {
            if (value.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            }
            if (type == typeof(bool))
            {
                switch (value.ValueKind)
                {
                    case JsonValueKind.True:
                        return true;
                    case JsonValueKind.False:
                        return false;
                    case JsonValueKind.Number:
                        return value.GetDouble() != 0;
                    default:
                        return bool.Parse(value.GetString());
                }
            }
            if (type.IsEnum)
            {
                return value.ValueKind == JsonValueKind.String ? Enum.Parse(type, value.GetString(), true) : Enum.ToObject(type, value.GetInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                double number = value.ValueKind == JsonValueKind.String ? double.Parse(value.GetString(), CultureInfo.InvariantCulture) : value.GetDouble();
                return System.Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return ResolveReference(value.GetString(), type);
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return ReadEvent(value, type);
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, value.GetArrayLength());
                int index = 0;
                foreach (JsonElement element in value.EnumerateArray())
                {
                    array.SetValue(Convert(element, elementType), index++);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elementType = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement element in value.EnumerateArray())
                {
                    list.Add(Convert(element, elementType));
                }
                return list;
            }
            if (value.ValueKind == JsonValueKind.Object)
            {
                object instance = type.IsValueType ? Activator.CreateInstance(type) : Serialization.CreateInstance(type);
                foreach (JsonProperty property in value.EnumerateObject())
                {
                    SetMember(instance, property.Name, property.Value);
                }
                return instance;
            }
            throw new FormatException("cannot make a " + type.Name + " from " + value.GetRawText());
        }

        /// <summary>The object at that path ("" is the root), or its component of the wanted type.</summary>
        Object ResolveReference(string path, Type type)
        {
            GameObject go;
            if (path == null || !objectsByPath.TryGetValue(path, out go))
            {
                throw new FormatException("no object at path '" + path + "'");
            }
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                return go;
            }
            Component component = go.GetComponent(type);
            if (ReferenceEquals(component, null))
            {
                throw new FormatException("object '" + path + "' has no " + type.Name);
            }
            return component;
        }

        /// <summary>An event from a list of { "target": path, "method": name } persistent calls.</summary>
        object ReadEvent(JsonElement value, Type type)
        {
            UnityEventBase unityEvent = (UnityEventBase)Serialization.CreateInstance(type);
            foreach (JsonElement call in value.EnumerateArray())
            {
                string path = call.GetProperty("target").GetString();
                string method = call.GetProperty("method").GetString();
                GameObject go;
                if (path == null || !objectsByPath.TryGetValue(path, out go))
                {
                    Error("event target: no object at path '" + path + "'");
                    continue;
                }
                Component target = null;
                foreach (Component component in go.components)
                {
                    if (HasPublicMethod(component.GetType(), method))
                    {
                        target = component;
                        break;
                    }
                }
                if (ReferenceEquals(target, null))
                {
                    Error("event target: no component on '" + path + "' has a public method " + method);
                    continue;
                }
                unityEvent.AddPersistentCall(target, method);
            }
            return unityEvent;
        }

        static bool HasPublicMethod(Type type, string name)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (method.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A type by its full name, from the loaded assemblies.</summary>
        static Type FindType(string fullName)
        {
            Type type;
            if (!typesByName.TryGetValue(fullName, out type))
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = type ?? assembly.GetType(fullName, false);
                }
                typesByName[fullName] = type;
            }
            return type;
        }

        void Error(string message)
        {
            Debug.LogError("Prefab " + prefabName + ": " + message);
        }
    }
}

// Stand-in for UnityEngine.ScriptableObject and Resources: assets are JSON files of their fields
// in the Resources folder beside the program; art and sound are blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public byte[] bytes { get; internal set; }
    }

    public static class Resources
    {
        public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            string file = Path.Combine(folder, path + ".json");
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (!File.Exists(file)) return null;
                return JsonAsset.Read(File.ReadAllText(file), type, Path.GetFileName(path));
            }
            if (type == typeof(TextAsset))
            {
                string text = Path.Combine(folder, path + ".txt");
                if (!File.Exists(text)) return null;
                return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(text), bytes = File.ReadAllBytes(text) };
            }
            // Any other type that Blank can build comes back as a blank asset even when no file
            // exists, where Unity returns null for a path it cannot find.
            return JsonAsset.Blank(type, Path.GetFileName(path));
        }

        /// <summary>
        /// UnloadAsset and UnloadUnusedAssets free nothing here, and the returned operation is
        /// already done.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }

    /// <summary>Reads an asset's fields from JSON, as the engine deserializes an asset.</summary>
    public static class JsonAsset
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Read(string json, Type type, string name)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                var asset = (Object)ReadValue(doc.RootElement, type);
                if (asset != null && asset.name == null) asset.name = name;
                return asset;
            }
        }

        /// <summary>Art and sound are blank: a texture, sprite or clip of that name.</summary>
        public static Object Blank(Type type, string name)
        {
            if (type.IsAbstract || type == typeof(Object) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null) return null;
            var blank = (Object)ctor.Invoke(null);
            blank.name = name;
            return blank;
        }

        public static void Populate(object target, JsonElement element)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
                    if (element.TryGetProperty(f.Name, out JsonElement value)) f.SetValue(target, ReadValue(value, f.FieldType));
                }
            }
            if (target is Object o && element.TryGetProperty("name", out JsonElement n) && n.ValueKind == JsonValueKind.String) o.name = n.GetString();
        }

        static object ReadValue(JsonElement e, Type type)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            if (type.IsEnum)
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
            if (type.IsArray)
            {
                Type et = type.GetElementType();
                Array a = Array.CreateInstance(et, e.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray()) a.SetValue(ReadValue(item, et), i++);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in e.EnumerateArray()) list.Add(ReadValue(item, type.GetGenericArguments()[0]));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (e.ValueKind == JsonValueKind.String) return Blank(type, e.GetString());
                object asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Blank(type, null);
                if (asset != null) Populate(asset, e);
                return asset;
            }
            if (type.IsClass && type != typeof(string) && e.ValueKind == JsonValueKind.Object)
            {
                object obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                Populate(obj, e);
                return obj;
            }
            return JsonSerializer.Deserialize(e.GetRawText(), type, new JsonSerializerOptions { IncludeFields = true });
        }
    }
}

// Stand-in for UnityEngine.AssetBundle and Caching. A bundle file is plain JSON: an object whose
// keys are asset types; each holds either a list of names (blank art: textures, sprites, sounds)
// or an object of named assets with their fields (ScriptableObjects), for example
// {"Texture2D": ["BG_night"]} or {"NaviList": {"navi_gm_start": {"dataList": [...]}}}.
// Art asked of a bundle by name is a blank placeholder of that name, listed or not.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        sealed class Entry
        {
            public Type type;
            public string name;
            public string json;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        readonly List<Entry> entries = new List<Entry>();
        readonly List<Object> loaded = new List<Object>();

        AssetBundle() { }

        public string path { get; private set; }

        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle { path = path, name = Path.GetFileName(path) };
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    foreach (JsonProperty group in doc.RootElement.EnumerateObject())
                    {
                        Type type = FindType(group.Name);
                        if (type == null)
                        {
                            Debug.LogWarning("AssetBundle " + bundle.name + ": unknown asset type " + group.Name);
                            continue;
                        }
                        if (group.Value.ValueKind == JsonValueKind.Array)
                        {
                            foreach (JsonElement n in group.Value.EnumerateArray())
                                bundle.entries.Add(new Entry { type = type, name = n.GetString() });
                        }
                        else
                        {
                            foreach (JsonProperty asset in group.Value.EnumerateObject())
                                bundle.entries.Add(new Entry { type = type, name = asset.Name, json = asset.Value.GetRawText() });
                        }
                    }
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                Debug.LogError("Failed to read data for the AssetBundle '" + bundle.name + "'.");
                return null;
            }
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            // Loads at once and gives back a request that is already done, while Unity's request
            // finishes on a later frame.
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path), isDone = true };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public Object LoadAsset(string name, Type type)
        {
            Entry entry = entries.FirstOrDefault(e => e.name == name && type.IsAssignableFrom(e.type));
            // Each call builds a new object from the entry, so two loads of one name give two
            // objects, while Unity returns the same loaded asset.
            if (entry != null) return Keep(Make(entry));
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            return Keep(JsonAsset.Blank(BlankType(type), name));
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            Object asset = LoadAsset(name, typeof(T));
            // The request is done at once, unlike Unity's, which completes over later frames.
            return new AssetBundleRequest { allAssets = asset != null ? new[] { asset } : new Object[0], isDone = true };
        }

        public Object[] LoadAllAssets() { return LoadAll(typeof(Object)); }

        public T[] LoadAllAssets<T>() where T : Object { return LoadAll(typeof(T)).Cast<T>().ToArray(); }

        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
        {
            return new AssetBundleRequest { allAssets = LoadAll(typeof(T)), isDone = true };
        }

        Object[] LoadAll(Type type)
        {
            return entries.Where(e => type.IsAssignableFrom(e.type)).Select(e => Keep(Make(e))).Where(o => o != null).ToArray();
        }

        static Object Make(Entry e)
        {
            return e.json != null ? JsonAsset.Read(e.json, e.type, e.name) : JsonAsset.Blank(e.type, e.name);
        }

        /// <summary>Textures in a bundle are Texture2D.</summary>
        static Type BlankType(Type asked)
        {
            return asked == typeof(Texture) ? typeof(Texture2D) : asked;
        }

        static Type FindType(string typeName)
        {
            lock (types)
            {
                if (types.TryGetValue(typeName, out Type found)) return found;
                found = typeof(Object).Assembly.GetType("UnityEngine." + typeName);
                if (found == null)
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Type t = assembly.GetType(typeName, false);
                        if (t != null && typeof(Object).IsAssignableFrom(t)) { found = t; break; }
                    }
                }
                if (found != null && !typeof(Object).IsAssignableFrom(found)) found = null;
                types[typeName] = found;
                return found;
            }
        }

        Object Keep(Object o)
        {
            if (o != null) loaded.Add(o);
            return o;
        }

        /// <summary>Frees the bundle; with true, the assets loaded from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in loaded) DestroyImmediate(o);
            loaded.Clear();
            DestroyImmediate(this);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get; internal set; }

        public Object asset { get { return allAssets != null && allAssets.Length > 0 ? allAssets[0] : null; } }
    }

    public static class Caching
    {
        /// <summary>
        /// Clears nothing and always reports success, while Unity deletes the cached bundle files
        /// and returns false while the cache is in use.
        /// </summary>
        public static bool CleanCache() { return true; }
    }
}

// Stand-in for UnityEngine.AssetBundle and Caching: bundle files whose assets come from host-set loaders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        /// <summary>Makes the asset of a name and type from a bundle, or null.</summary>
        public static Func<AssetBundle, string, Type, Object> loader;

        /// <summary>Makes all the assets of a type from a bundle.</summary>
        public static Func<AssetBundle, Type, Object[]> allLoader;

        readonly List<Object> loaded = new List<Object>();

        AssetBundle() { }

        public string path { get; private set; }

        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            return new AssetBundle { path = path, name = Path.GetFileName(path) };
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path), isDone = true };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return Keep(loader?.Invoke(this, name, typeof(T))) as T;
        }

        public Object[] LoadAllAssets() { return LoadAll(typeof(Object)); }

        public T[] LoadAllAssets<T>() where T : Object { return LoadAll(typeof(T)).Cast<T>().ToArray(); }

        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
        {
            return new AssetBundleRequest { allAssets = LoadAll(typeof(T)), isDone = true };
        }

        Object[] LoadAll(Type type)
        {
            Object[] all = allLoader?.Invoke(this, type) ?? new Object[0];
            return all.Where(o => o != null && type.IsInstanceOfType(o)).Select(Keep).ToArray();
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
        public static bool CleanCache() { return true; }
    }
}

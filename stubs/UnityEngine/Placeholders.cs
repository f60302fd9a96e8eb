// The engine stand-in's serialized references and clones. A serialized field of a GameObject or
// Component type that a scene would fill gets a placeholder child named after the field; a manager
// that the boot scene holds is referenced instead. Instantiate copies a hierarchy and its fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        public static void Wire(Component c)
        {
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(c);
                if (value == null && (ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))))
                {
                    f.SetValue(c, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
                    continue;
                }
                if (ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft)) continue;
                if (value is Object o && o) continue;
                object filled = Fill(c, f.Name, ft);
                if (filled != null) f.SetValue(c, filled);
            }
        }

        static object Fill(Component owner, string fieldName, Type ft)
        {
            if (ft != typeof(GameObject) && Managers.IsManager(ft))
            {
                Object existing = Object.FindObjectOfType(ft);
                if (existing) return existing;
            }
            if (ft != typeof(GameObject) && (ft.IsAbstract || OnPath(owner.transform, ft))) return null;
            var go = new GameObject(fieldName, true) { isPlaceholder = true };
            go.transform.SetParent(owner.transform, false);
            if (ft == typeof(GameObject)) return go;
            if (ft == typeof(Transform)) return go.transform;
            return go.AddComponent(ft, true);
        }

        static bool OnPath(Transform t, Type type)
        {
            for (; t != null; t = t.parent)
                if (t.gameObject.components.Any(c => c.GetType() == type)) return true;
            return false;
        }
    }

    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static GameObject CloneGameObject(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CopyTree(original, map, false);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            clone.transform.SetParent(parent, false);
            clone.SetActive(original.activeSelf);
            return clone;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map, bool active)
        {
            var go = new GameObject(original.name + (map.Count == 0 ? "(Clone)" : ""), active)
            {
                isPlaceholder = original.isPlaceholder,
                layer = original.layer,
                tag = original.tag
            };
            map[original] = go;
            map[original.transform] = go.transform;
            go.transform.localPosition = original.transform.localPosition;
            go.transform.localRotation = original.transform.localRotation;
            go.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in original.transform.children)
            {
                if (child.destroyed) continue;
                GameObject childCopy = CopyTree(child.gameObject, map, child.gameObject.activeSelf);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engineType = t.Assembly != EngineLoop.gameAssembly;
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly && !engineType) continue;
                    if (!engineType && (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
                    if (engineType && (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.Name.Contains("coroutines") || f.Name.Contains("invokes"))) continue;
                    if (engineType && (f.Name == "awoken" || f.Name == "started" || f.Name == "onEnableCalled" || f.Name.Contains("gameObject"))) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }

        public static Object CloneAsset(Object original)
        {
            Object copy = original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}

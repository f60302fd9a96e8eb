// The engine stand-in's serialized references and clones. A serialized field of a GameObject or
// Component type that a scene would fill gets a placeholder child named after the field; a manager
// that the boot scene holds is referenced instead. Instantiate copies a hierarchy and its fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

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
            Transform parent = c.transform;
            if (NamesChild(c.GetType(), ContentRoot) && !parent.children.Any(t => t.gameObject.name == ContentRoot && !t.destroyed))
            {
                var root = new GameObject(ContentRoot, false) { isPlaceholder = true };
                root.transform.SetParent(parent, false);
                parent = root.transform;
            }
            // Objects first, so that a field named "dialog_text" can go under the one named "dialog";
            // one of the same type ("panel_x" and "panel_x_network") is its sibling, not its part.
            var made = new Dictionary<string, Transform>();
            var madeType = new Dictionary<string, Type>();
            // A field named "root" or "all", which the code shows and hides, holds the others, as in the scene.
            string rootField = SerializedFields(c.GetType()).Where(f => IsObjectField(f.FieldType) && RootFields.Contains(f.Name)).Select(f => f.Name).FirstOrDefault();
            foreach (FieldInfo f in SerializedFields(c.GetType()).OrderBy(f => IsObjectField(f.FieldType) ? 0 : 1).ThenBy(f => f.Name == rootField ? 0 : 1).ThenBy(f => f.Name.Length))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(c);
                if (value == null && ft.IsArray)
                {
                    f.SetValue(c, FillArray(c, parent, f.Name, ft.GetElementType()));
                    continue;
                }
                if (value == null && ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(c, Activator.CreateInstance(ft));
                    continue;
                }
                if (value is Object o && o) continue;
                if (value == null && typeof(Object).IsAssignableFrom(ft) && !typeof(ScriptableObject).IsAssignableFrom(ft) && !IsObjectField(ft))
                {
                    f.SetValue(c, JsonAsset.Blank(ft, f.Name));
                    continue;
                }
                if (!IsObjectField(ft)) continue;
                string owner = made.Keys.Where(k => f.Name.StartsWith(k + "_") && madeType[k] != ft).OrderByDescending(k => k.Length).FirstOrDefault();
                if (owner == null && rootField != null && made.ContainsKey(rootField)) owner = rootField;
                // A dialog of its own stays open while this one's content closes, so it sits beside that content.
                Transform at = owner != null ? made[owner] : NamesChild(ft, ContentRoot) ? c.transform : parent;
                object filled = Fill(c, at, f.Name, ft, v => f.SetValue(c, v));
                if (filled == null) continue;
                f.SetValue(c, filled);
                made[f.Name] = filled is GameObject g ? g.transform : ((Component)filled).transform;
                madeType[f.Name] = ft;
            }
            // "all" is the content the code opens, so it starts closed, as "All" does.
            if (rootField == "all" && made.TryGetValue(rootField, out Transform content) && content.parent == parent && content.gameObject.isPlaceholder)
                content.gameObject.SetActive(false);
        }

        static readonly string[] RootFields = { "root", "all" };

        static bool IsObjectField(Type ft)
        {
            return ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft);
        }

        /// <summary>An array of scene objects that the scene fills is given five placeholders, the
        /// most that this project's scenes hold in one (five life icons, five buddies).</summary>
        const int ArrayPlaceholders = 5;

        static Array FillArray(Component c, Transform parent, string name, Type et)
        {
            if (!IsObjectField(et)) return Array.CreateInstance(et, 0);
            Array a = Array.CreateInstance(et, ArrayPlaceholders);
            for (int i = 0; i < ArrayPlaceholders; i++)
            {
                int index = i;
                a.SetValue(Fill(c, parent, name + "[" + i + "]", et, v => a.SetValue(v, index)), i);
            }
            return a;
        }

        /// <summary>The child that holds a scene object's content; a component whose code opens and
        /// closes it by that name starts closed, as the scenes save their dialogs.</summary>
        const string ContentRoot = "All";
        static readonly Dictionary<Type, bool> namesRoot = new Dictionary<Type, bool>();

        static bool NamesChild(Type type, string child)
        {
            if (namesRoot.TryGetValue(type, out bool found)) return found;
            for (Type t = type; t != null && !found && t.Assembly == type.Assembly; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (LoadsString(m, child)) { found = true; break; }
            namesRoot[type] = found;
            return found;
        }

        static bool LoadsString(MethodInfo m, string value)
        {
            byte[] il = m.GetMethodBody()?.GetILAsByteArray();
            if (il == null) return false;
            for (int i = 0; i + 4 < il.Length; i++)
            {
                if (il[i] != 0x72 || il[i + 4] != 0x70) continue;
                try
                {
                    if (m.Module.ResolveString(BitConverter.ToInt32(il, i + 1)) == value) return true;
                }
                catch (ArgumentException) { }
            }
            return false;
        }

        /// <summary>Where each component made for a field is referenced, so that it can be re-pointed
        /// when the placeholder turns out to be a subclass of the field's type.</summary>
        static readonly ConditionalWeakTable<Component, Action<Component>> references = new ConditionalWeakTable<Component, Action<Component>>();

        /// <summary>A clone of a placeholder component is referenced from the clone's own fields, so
        /// it can be re-pointed there the same way.</summary>
        internal static void ReferCopy(Component from, Component copy, IEnumerable<Component> cloned)
        {
            if (!references.TryGetValue(from, out _)) return;
            references.AddOrUpdate(copy, v =>
            {
                foreach (Component owner in cloned)
                    foreach (FieldInfo f in SerializedFields(owner.GetType()))
                        if (ReferenceEquals(f.GetValue(owner), copy)) f.SetValue(owner, v);
            });
        }

        /// <summary>A placeholder made for a field of a base type (a UIWidget) that the code asks for
        /// as a subclass (a UISprite) becomes that subclass in place, keeping its values.</summary>
        public static Component Become(GameObject go, Type type)
        {
            Component old = go.components.FirstOrDefault(c => !c.destroyed && c.GetType() != type && c.GetType().IsAssignableFrom(type) && references.TryGetValue(c, out _));
            if (old == null) return null;
            var comp = (Component)Activator.CreateInstance(type, true);
            comp.gameObject = go;
            Cloner.CopyFields(old, comp, new Dictionary<Object, Object>());
            go.components[go.components.IndexOf(old)] = comp;
            old.destroyed = true;
            references.TryGetValue(old, out Action<Component> repoint);
            references.AddOrUpdate(comp, repoint);
            repoint(comp);
            Wire(comp);
            if (comp is MonoBehaviour mb && go.activeInHierarchy) mb.Activate();
            return comp;
        }

        /// <summary>A placeholder prefab cloned for code that takes the clone as one subclass of its
        /// type (a cast in a calling method, else in that method's class) becomes that subclass
        /// first, as the scene's prefab would be.</summary>
        public static Component AsCallerTakes(Component c)
        {
            Type type = c.GetType();
            if (type.IsSealed || !c.gameObject.isPlaceholder || !references.TryGetValue(c, out _)) return c;
            foreach (var frame in new System.Diagnostics.StackTrace().GetFrames())
            {
                MethodBase m = frame.GetMethod();
                if (m == null || m.Module.Assembly != EngineLoop.gameAssembly) continue;
                Type outer = m.DeclaringType;
                while (outer?.DeclaringType != null) outer = outer.DeclaringType;
                Type sub = CastTarget(type, new[] { m }) ?? (outer == null ? null : CastTarget(type, MethodsOf(outer)) ?? PrefabFieldTarget(type, outer)) ?? DataTarget(type, m);
                if (sub != null) return Become(c.gameObject, sub) ?? c;
            }
            return c;
        }

        /// <summary>The one subclass of the type whose code takes the row data that the calling method
        /// holds (a parameter of a subclass of the game's data type): the prefab that shows such rows.</summary>
        static Type DataTarget(Type type, MethodBase m)
        {
            Type[] subclasses = null;
            foreach (ParameterInfo p in m.GetParameters())
            {
                Type data = p.ParameterType;
                if (data.IsValueType || data.Assembly != EngineLoop.gameAssembly || data.BaseType?.Assembly != EngineLoop.gameAssembly) continue;
                subclasses = subclasses ?? EngineLoop.gameAssembly.GetTypes().Where(t => t != type && type.IsAssignableFrom(t) && !t.IsAbstract).ToArray();
                Type[] found = subclasses.Where(s => CastTarget(data.BaseType, MethodsOf(s)) == data).ToArray();
                if (found.Length == 1) return found[0];
            }
            return null;
        }

        /// <summary>The one strict subclass of the type that the class holds a serialized field of: the
        /// prefab its scene gives the list it fills.</summary>
        static Type PrefabFieldTarget(Type type, Type owner)
        {
            var found = SerializedFields(owner).Select(f => f.FieldType).Where(t => t != type && type.IsAssignableFrom(t) && !t.IsAbstract).Distinct().ToList();
            return found.Count == 1 ? found[0] : null;
        }

        static IEnumerable<MethodBase> MethodsOf(Type t)
        {
            foreach (MethodBase m in t.GetMethods(Flags | BindingFlags.Static)) yield return m;
            foreach (MethodBase m in t.GetConstructors(Flags | BindingFlags.Static)) yield return m;
            foreach (Type n in t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                foreach (MethodBase m in MethodsOf(n)) yield return m;
        }

        /// <summary>The one strict subclass of the type that the methods cast to (castclass, isinst)
        /// or take as a parameter (a list's handler of its rows).</summary>
        static Type CastTarget(Type type, IEnumerable<MethodBase> methods)
        {
            var found = new HashSet<Type>();
            foreach (MethodBase m in methods)
            {
                foreach (ParameterInfo p in m.GetParameters())
                    if (p.ParameterType != type && type.IsAssignableFrom(p.ParameterType) && !p.ParameterType.IsAbstract) found.Add(p.ParameterType);
                byte[] il;
                try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { il = null; }
                if (il == null) continue;
                for (int i = 0; i + 4 < il.Length; i++)
                {
                    if (il[i] != 0x74 && il[i] != 0x75) continue;
                    try
                    {
                        Type t = m.Module.ResolveType(BitConverter.ToInt32(il, i + 1),
                            m.DeclaringType?.IsGenericType == true ? m.DeclaringType.GetGenericArguments() : null,
                            m.IsGenericMethod ? m.GetGenericArguments() : null);
                        if (t != type && type.IsAssignableFrom(t) && !t.IsAbstract) found.Add(t);
                    }
                    catch (Exception) { }
                }
            }
            return found.Count == 1 ? found.First() : null;
        }

        static object Fill(Component owner, Transform parent, string fieldName, Type ft, Action<Component> repoint)
        {
            if (ft != typeof(GameObject) && Managers.IsManager(ft))
            {
                Object existing = Object.FindObjectOfType(ft);
                if (existing) return existing;
            }
            // A field of a type the owner sits under refers to that object, as the scene wires it.
            if (ft != typeof(GameObject) && ft != typeof(Transform) && !ft.IsAbstract && OnPath(owner.transform, ft))
                return Above(owner.transform.parent, ft);
            if (ft != typeof(GameObject) && ft != typeof(Transform) && ft.IsAbstract) return null;
            var go = new GameObject(fieldName, true) { isPlaceholder = true };
            go.transform.SetParent(parent, false);
            if (ft == typeof(GameObject)) return go;
            if (ft == typeof(Transform)) return go.transform;
            Component made = go.AddComponent(ft, true);
            references.AddOrUpdate(made, repoint);
            return made;
        }

        static Component Above(Transform t, Type type)
        {
            for (; t != null; t = t.parent)
                foreach (Component c in t.gameObject.components)
                    if (c.GetType() == type && !c.destroyed) return c;
            return null;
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
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) Placeholders.ReferCopy(from, (Component)pair.Value, map.Values.OfType<Component>());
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

        public static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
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

// Stand-in for the animation events of UnityEngine's animation clips. A scene's clips are not
// written, so a clip that a placeholder plays (Animator.Play, or its default clip when it is
// switched on) lasts one second and then sends the events such a clip sends at its end: the methods
// of the object's scripts that nothing in the game calls and that end the wait for the clip.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class AnimationEvents
    {
        const float ClipLength = 1f;
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<(GameObject go, float time)> playing = new List<(GameObject, float)>();
        static readonly Dictionary<Type, MethodInfo[]> receivers = new Dictionary<Type, MethodInfo[]>();
        static HashSet<MethodBase> called;
        static HashSet<string> named;

        /// <summary>The clip an Animator of a placeholder plays.</summary>
        public static void Play(GameObject go)
        {
            if (go == null || !go.isPlaceholder) return;
            playing.RemoveAll(p => p.go == go);
            playing.Add((go, Time.time + ClipLength));
        }

        /// <summary>A placeholder switched on plays its default clip, if its scripts take events.</summary>
        public static void Activated(GameObject go)
        {
            if (go.isPlaceholder && go.components.Any(c => c is MonoBehaviour && Receivers(c.GetType()).Length > 0)) Play(go);
        }

        /// <summary>Run each frame: the clips that have ended send their events.</summary>
        public static void Step()
        {
            foreach (var p in playing.ToArray())
            {
                if (p.time > Time.time) continue;
                playing.Remove(p);
                if (p.go.destroyed || !p.go.activeInHierarchy) continue;
                // Events go to the scripts on the animated object; a bare placeholder for an
                // Animator field stands for the scripted object above it.
                for (Transform t = p.go.transform; t != null; t = t.parent)
                {
                    MonoBehaviour[] scripts = t.gameObject.components.OfType<MonoBehaviour>().Where(c => !c.destroyed && Receivers(c.GetType()).Length > 0).ToArray();
                    if (scripts.Length > 0)
                    {
                        foreach (MonoBehaviour mb in scripts)
                            foreach (MethodInfo m in Receivers(mb.GetType()))
                                if (!mb.destroyed) Messages.Call(mb, m, null);
                        break;
                    }
                    if (t.gameObject.components.Any(c => c is MonoBehaviour) || !t.gameObject.isPlaceholder) break;
                }
            }
        }

        static readonly HashSet<string> unityMessages = new HashSet<string>
        {
            "Awake", "Start", "Update", "LateUpdate", "FixedUpdate", "OnEnable", "OnDisable", "OnDestroy",
            "OnGUI", "OnValidate", "Reset", "OnApplicationPause", "OnApplicationFocus", "OnApplicationQuit",
            "OnLevelWasLoaded", "OnBecameVisible", "OnBecameInvisible", "OnTransformParentChanged",
        };

        static MethodInfo[] Receivers(Type type)
        {
            if (receivers.TryGetValue(type, out MethodInfo[] found)) return found;
            if (called == null) ScanGame();
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t.Assembly == EngineLoop.gameAssembly; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.ReturnType == typeof(void) && m.GetParameters().Length == 0 && !m.IsAbstract && !m.IsSpecialName
                        && !m.Name.StartsWith("<") && !unityMessages.Contains(m.Name) && !m.Name.StartsWith("On")
                        && !called.Contains(m) && !named.Contains(m.Name) && (m.GetBaseDefinition() == m || !called.Contains(m.GetBaseDefinition()))
                        && EndsWait(m, 2))
                        list.Add(m);
            found = list.ToArray();
            receivers[type] = found;
            return found;
        }

        /// <summary>An event that ends a wait: it clears a flag of its object that the object's code
        /// reads elsewhere (a loop waiting for the clip), or calls a method that does.</summary>
        static bool EndsWait(MethodBase m, int depth)
        {
            byte[] il;
            try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { return false; }
            if (il == null) return false;
            for (int i = 0; i + 5 < il.Length; i++)
            {
                try
                {
                    if (il[i] == 0x16 && il[i + 1] == 0x7D)
                    {
                        FieldInfo f = m.Module.ResolveField(BitConverter.ToInt32(il, i + 2));
                        if (f != null && f.FieldType == typeof(bool) && ReadElsewhere(f, m)) return true;
                    }
                    if (depth > 0 && (il[i] == 0x28 || il[i] == 0x6F) && (BitConverter.ToInt32(il, i + 1) >> 24) == 0x06)
                    {
                        MethodBase target = m.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1));
                        if (target != null && target != m && !target.IsStatic && EndsWait(target, depth - 1)) return true;
                    }
                }
                catch (Exception) { }
            }
            return false;
        }

        static bool ReadElsewhere(FieldInfo f, MethodBase writer)
        {
            Type owner = f.DeclaringType;
            while (owner.DeclaringType != null) owner = owner.DeclaringType;
            var types = new List<Type> { owner };
            types.AddRange(owner.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic));
            foreach (Type t in types)
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m == writer) continue;
                    byte[] il;
                    try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { continue; }
                    if (il == null) continue;
                    for (int i = 0; i + 4 < il.Length; i++)
                        if (il[i] == 0x7B)
                            try { if (m.Module.ResolveField(BitConverter.ToInt32(il, i + 1)) == f) return m.Name.Contains("MoveNext") || m.ReturnType == typeof(System.Collections.IEnumerator); } catch (Exception) { }
                }
            return false;
        }

        /// <summary>Every method the game's code calls or takes as a delegate, and every string it names.</summary>
        static void ScanGame()
        {
            called = new HashSet<MethodBase>();
            named = new HashSet<string>();
            if (EngineLoop.gameAssembly == null) return;
            Type[] types;
            try { types = EngineLoop.gameAssembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type t in types)
            {
                var bodies = new List<MethodBase>();
                bodies.AddRange(t.GetMethods(Flags | BindingFlags.Static));
                bodies.AddRange(t.GetConstructors(Flags | BindingFlags.Static));
                foreach (MethodBase m in bodies)
                {
                    byte[] il;
                    try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { il = null; }
                    if (il == null) continue;
                    for (int i = 0; i + 4 < il.Length; i++)
                    {
                        byte op = il[i];
                        int at = i + 1;
                        if (op == 0xFE && (il[i + 1] == 0x06 || il[i + 1] == 0x07) && i + 5 < il.Length) at = i + 2;
                        else if (op != 0x28 && op != 0x6F && op != 0x72) continue;
                        int token = BitConverter.ToInt32(il, at);
                        try
                        {
                            if (op == 0x72) { if ((token >> 24) == 0x70) named.Add(m.Module.ResolveString(token)); }
                            else if ((token >> 24) == 0x06 || (token >> 24) == 0x0A || (token >> 24) == 0x2B)
                            {
                                MethodBase target = m.Module.ResolveMethod(token,
                                    t.IsGenericType ? t.GetGenericArguments() : null,
                                    m.IsGenericMethod ? m.GetGenericArguments() : null);
                                if (target != null) called.Add(target is MethodInfo mi && mi.IsGenericMethod ? mi.GetGenericMethodDefinition() : target);
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
        }
    }
}

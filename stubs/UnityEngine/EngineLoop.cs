// The engine stand-in's frame loop: the live objects, Start/Update/LateUpdate, coroutines and Invoke
// on simulated time, deferred Destroy, and scene loads. The host (stubs/Player) calls Boot and Frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameStep = 1f / 30f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        static readonly Queue<Action> mainThreadQueue = new Queue<Action>();
        static string pendingScene;
        static int pendingIO;

        public static string currentScene { get; private set; }

        /// <summary>The assembly that holds the game's scene controllers and managers.</summary>
        public static Assembly gameAssembly { get; private set; }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static void Track(MonoBehaviour mb) { behaviours.Add(mb); }

        internal static IEnumerable<GameObject> AllObjects() { return objects.Where(o => !o.destroyed).ToArray(); }

        /// <summary>Sets the player's data folder (Application.persistentDataPath).</summary>
        public static void Configure(string dataPath)
        {
            System.IO.Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
        }

        /// <summary>Marks a request to a server as in flight: frames wait (in real time, a few
        /// seconds at most) for its reply, so simulated time does not run past it.</summary>
        public static void BeginIO() { Interlocked.Increment(ref pendingIO); }

        public static void EndIO() { Interlocked.Decrement(ref pendingIO); }

        static void WaitForIO()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (Volatile.Read(ref pendingIO) > 0 && watch.ElapsedMilliseconds < 5000) Thread.Sleep(1);
        }

        /// <summary>Runs an action on the main thread during the next frame.</summary>
        public static void RunOnMainThread(Action action)
        {
            lock (mainThreadQueue) mainThreadQueue.Enqueue(action);
        }

        /// <summary>Loads the boot scene: its controller and one object of each manager.</summary>
        public static void Boot(Assembly game, string sceneName)
        {
            gameAssembly = game;
            foreach (Type t in Managers.Types(game)) Managers.Create(t);
            currentScene = sceneName;
            BuildScene(sceneName);
        }

        /// <summary>Runs one frame: time, Start, Update, Invoke, coroutines, LateUpdate, end of frame, destroys, scene load.</summary>
        public static void Frame()
        {
            WaitForIO();
            Time.Advance(FrameStep);
            Action[] actions;
            lock (mainThreadQueue) { actions = mainThreadQueue.ToArray(); mainThreadQueue.Clear(); }
            foreach (Action a in actions) Guard(a);

            MonoBehaviour[] live = behaviours.Where(b => !b.destroyed).ToArray();
            foreach (MonoBehaviour mb in live)
            {
                if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    mb.started = true;
                    MethodInfo start = Messages.Find(mb.GetType(), "Start");
                    if (start != null)
                    {
                        object r = Messages.Call(mb, start, null);
                        if (r is System.Collections.IEnumerator e) mb.StartCoroutine(e);
                    }
                }
            }
            foreach (MonoBehaviour mb in live)
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Messages.Send(mb, "Update");
            foreach (MonoBehaviour mb in live)
                if (!mb.destroyed && mb.invokes.Count > 0 && mb.isActiveAndEnabled) mb.RunInvokes();
            AnimationEvents.Step();
            StepCoroutines(live, false);
            foreach (MonoBehaviour mb in live)
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Messages.Send(mb, "LateUpdate");
            StepCoroutines(live, true);

            foreach (var entry in pendingDestroy.ToArray())
            {
                if (entry.time > Time.time) continue;
                pendingDestroy.Remove(entry);
                DestroyNow(entry.obj);
            }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(o => o.destroyed);

            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
        }

        static void StepCoroutines(MonoBehaviour[] live, bool endOfFrame)
        {
            foreach (MonoBehaviour mb in live)
            {
                if (mb.destroyed || mb.coroutines.Count == 0) continue;
                foreach (Coroutine co in mb.coroutines.ToArray())
                    if (co.Ready(endOfFrame)) co.Step();
            }
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    foreach (Transform t in go.transform.SelfAndDescendants().ToArray())
                        foreach (Component c in t.gameObject.components.ToArray())
                            if (c is MonoBehaviour mb) mb.Deactivate();
                foreach (Transform t in go.transform.SelfAndDescendants().ToArray())
                {
                    foreach (Component c in t.gameObject.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken) Messages.Send(mb, "OnDestroy");
                        c.destroyed = true;
                    }
                    t.gameObject.destroyed = true;
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Transform tr)
            {
                DestroyNow(tr.gameObject);
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb)
                {
                    if (comp.gameObject.activeInHierarchy) mb.Deactivate();
                    if (mb.awoken) Messages.Send(mb, "OnDestroy");
                }
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        internal static void ActivationChanged(Transform moved, bool wasActive)
        {
            foreach (Transform t in moved.SelfAndDescendants().ToArray())
            {
                if (!t.gameObject.activeSelf) continue;
                foreach (Component c in t.gameObject.components.ToArray())
                    if (c is MonoBehaviour mb) { if (wasActive) mb.Deactivate(); else mb.Activate(); }
            }
            if (!wasActive) AnimationEvents.Activated(moved.gameObject);
        }

        internal static void RequestScene(string name) { pendingScene = name; }

        static void LoadSceneNow(string name)
        {
            foreach (GameObject go in AllObjects())
                if (go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            currentScene = name;
            BuildScene(name);
            foreach (GameObject go in AllObjects())
                if (go.keepOnLoad && go.transform.parent == null)
                    go.BroadcastMessage("OnLevelWasLoaded", 0, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>A scene is one object holding its controller: "Title" holds TitleController.</summary>
        static void BuildScene(string name)
        {
            Type controller = gameAssembly?.GetType(name + "Controller");
            if (controller == null)
            {
                Debug.LogWarning("Scene '" + name + "' has no controller in the build");
                return;
            }
            Managers.Create(controller);
        }

        /// <summary>Sends a message to every live behaviour, as the engine does for application events.</summary>
        public static void SendToAll(string message, object value)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed) continue;
                MethodInfo m = Messages.Find(mb.GetType(), message);
                if (m != null) Messages.Call(mb, m, value);
            }
        }
    }

    /// <summary>Objects that a scene holds from the start: controllers and the boot scene's managers.</summary>
    internal static class Managers
    {
        /// <summary>Each MonoBehaviour reached through a static instance: SingletonMonoBehaviour
        /// subclasses and classes with a static field of their own type. A type whose subclass
        /// qualifies is left to the subclass; scene controllers stay in their scenes.</summary>
        public static List<Type> Types(Assembly game)
        {
            Type[] all = game.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericType && typeof(MonoBehaviour).IsAssignableFrom(t)).ToArray();
            List<Type> found = all.Where(t => !IsSceneController(t) && (IsSingleton(t) || HasStaticInstance(t))).ToList();
            found.RemoveAll(t => found.Any(o => o != t && t.IsAssignableFrom(o)));
            return found;
        }

        static bool IsSceneController(Type t)
        {
            for (Type b = t; b != null; b = b.BaseType)
                if (b.Name == "SceneBehaviour") return true;
            return false;
        }

        static bool IsSingleton(Type t)
        {
            for (Type b = t.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition().Name == "SingletonMonoBehaviour`1") return true;
            return false;
        }

        static bool HasStaticInstance(Type t)
        {
            for (Type b = t; b != null && b.Assembly == t.Assembly; b = b.BaseType)
                if (b.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Any(f => f.FieldType.IsAssignableFrom(t) && f.FieldType != typeof(object) && f.Name.TrimStart('_').ToLowerInvariant() == "instance"))
                    return true;
            return false;
        }

        public static bool IsManager(Type t)
        {
            return !IsSceneController(t) && (IsSingleton(t) || HasStaticInstance(t));
        }

        /// <summary>Creates a scene object with the component, its serialized references wired, then wakes it.
        /// Its other components are not written either, so it is a placeholder too.</summary>
        public static Component Create(Type type)
        {
            var go = new GameObject(type.Name, false) { isPlaceholder = true };
            Component c = go.AddComponent(type, true);
            go.SetActive(true);
            return c;
        }
    }
}

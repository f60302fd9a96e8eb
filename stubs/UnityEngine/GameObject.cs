// Stand-in for UnityEngine.GameObject: components, active state, the hierarchy's lifecycle calls,
// SendMessage. A placeholder stands for a scene or prefab object whose content is not written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        internal bool isPlaceholder;
        bool active = true;
        Transform trans;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] types) : this(name, true)
        {
            foreach (Type t in types) AddComponent(t);
        }

        internal GameObject(string name, bool activeSelf)
        {
            this.name = name;
            active = activeSelf;
            trans = new Transform();
            trans.gameObject = this;
            components.Add(trans);
            EngineLoop.Register(this);
        }

        public Transform transform { get { return trans; } }

        public GameObject gameObject { get { return this; } }

        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here. Unity throws when the tag is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active) return false;
                Transform p = trans.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // A placeholder may be on where the scene kept it off: switching it on still plays its clip.
            if (value && active && !destroyed && activeInHierarchy) AnimationEvents.Activated(this);
            if (active == value || destroyed) return;
            List<GameObject> all = trans.SelfAndDescendants().Select(t => t.gameObject).ToList();
            List<bool> before = all.Select(g => g.activeInHierarchy).ToList();
            active = value;
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].activeInHierarchy == before[i]) continue;
                foreach (Component c in all[i].components.ToArray())
                    if (c is MonoBehaviour mb) { if (value) mb.Activate(); else mb.Deactivate(); }
            }
            if (value && activeInHierarchy) AnimationEvents.Activated(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) { return AddComponent(type, false); }

        internal Component AddComponent(Type type, bool wire)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req, wire);
            if (type == typeof(Transform)) return trans;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (wire) Placeholders.Wire(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            // Unity's GetComponent never adds anything. Here a placeholder that lacks the type
            // gets a component from Placeholders.Become or a newly wired one, so the lookup yields
            // a component instead of null.
            if (isPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !destroyed)
                return Placeholders.Become(this, type) ?? AddComponent(type, true);
            return null;
        }

        public Component GetComponent(string typeName)
        {
            return components.FirstOrDefault(c => c.GetType().Name == typeName && !c.destroyed);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (Transform t in trans.SelfAndDescendants())
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                list.AddRange(t.gameObject.GetComponents<T>());
            }
            return list.ToArray();
        }

        /// <summary>
        /// Unity, by default, skips inactive objects on the way up. This stub returns components
        /// from inactive ones too.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = trans; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponents<T>().FirstOrDefault();
                if (c != null) return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                MethodInfo m = Messages.Find(c.GetType(), methodName);
                if (m == null) continue;
                received = true;
                Messages.Call(c, m, value);
            }
            // A bare placeholder made for a GameObject field stands for the scene's target of the
            // message, the nearest object above it that receives it.
            if (!received && isPlaceholder && components.All(c => c is Transform))
                for (Transform t = trans.parent; t != null && !received; t = t.parent)
                    if (t.gameObject.components.Any(c => c is MonoBehaviour && !c.destroyed && Messages.Find(c.GetType(), methodName) != null))
                    {
                        t.gameObject.SendMessage(methodName, value, options);
                        received = true;
                    }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// The options argument is ignored and every call uses DontRequireReceiver. In Unity,
        /// RequireReceiver logs an error when nothing receives the message.
        /// </summary>
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (Transform t in trans.SelfAndDescendants().ToArray())
                if (t.gameObject.activeInHierarchy) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            // Only a whole-name match is tried. Unity also treats a name containing slashes as a
            // hierarchy path, which this stub does not.
            return EngineLoop.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}

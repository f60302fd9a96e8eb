// Stand-in for UnityEngine.Object: names, instance ids, Unity's "== null" for destroyed objects,
// Destroy, DontDestroyOnLoad, FindObjectOfType and Instantiate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        int instanceId = nextId++;
        internal bool destroyed;
        string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID() { return instanceId; }

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = nextId++;
            return copy;
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && destroyed;
        }

        public override int GetHashCode() { return instanceId; }

        public override string ToString()
        {
            return (name ?? "") + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyObject(Object obj) { Destroy(obj); }

        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // worldPositionStays is ignored here, so the clone is placed just as the two-argument
            // overload places it, unlike Unity, where the flag chooses between keeping the world
            // position and keeping the local position under the new parent.
            return (T)Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = (T)Clone(original, null);
            GameObject go = clone as GameObject ?? (clone as Component)?.gameObject;
            if (go != null)
            {
                go.transform.position = position;
                go.transform.rotation = rotation;
            }
            return clone;
        }

        public static Object Instantiate(Object original) { return Clone(original, null); }

        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent); }

        static Object Clone(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return Cloner.CloneGameObject(go, parent);
            if (original is Component c)
            {
                c = Placeholders.AsCallerTakes(c);
                GameObject clone = Cloner.CloneGameObject(c.gameObject, parent);
                int index = c.gameObject.components.IndexOf(c);
                return clone.components[index];
            }
            return Cloner.CloneAsset(original);
        }
    }
}

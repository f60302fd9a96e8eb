// Stand-in for UnityEngine.Component and Behaviour: the parts of a GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject != null ? gameObject.name : base.name; }
            set { if (gameObject != null) gameObject.name = value; else base.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }

        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }

        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb) mb.EnabledChanged();
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && gameObject != null && gameObject.activeInHierarchy; } }
    }
}

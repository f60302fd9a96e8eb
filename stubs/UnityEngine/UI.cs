// Stand-in for UnityEngine.RectTransform, UnityEngine.UI (Graphic, Image, Selectable, Button) and EventSystems.EventSystem.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A component beside the object's Transform (which GameObject makes itself); it converts
    /// to that Transform, so it can be passed where a Transform is wanted.</summary>
    public class RectTransform : Component
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; } = Vector2.zero;

        public Vector3 localPosition
        {
            get { return transform.localPosition; }
            set { transform.localPosition = value; }
        }

        public static implicit operator Transform(RectTransform rt) { return rt != null ? rt.transform : null; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>() ?? gameObject.AddComponent<RectTransform>(); }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }

        public void SetNativeSize()
        {
            if (sprite == null) return;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        /// <summary>
        /// Unity's ButtonClickedEvent derives from UnityEvent, but this one is a plain list of
        /// Actions with only AddListener, RemoveAllListeners and Invoke.
        /// </summary>
        public class ButtonClickedEvent
        {
            readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) { listeners.Add(call); }

            public void RemoveAllListeners() { listeners.Clear(); }

            public void Invoke()
            {
                foreach (Action call in listeners.ToArray()) call();
            }
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current
        {
            get
            {
                foreach (Object o in FindObjectsOfType(typeof(EventSystem)))
                    if (((EventSystem)o).enabled) return (EventSystem)o;
                return null;
            }
        }

        /// <summary>
        /// Always false in this stub, whereas Unity raycasts to find out whether the pointer is
        /// over a UI object.
        /// </summary>
        public bool IsPointerOverGameObject() { return false; }
    }
}

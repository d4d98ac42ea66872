// Stand-in for the Unity engine's UI, event system and TextMesh Pro (not the engine): the members
// that the scripts in src/ call, and the pointer that sends them events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() => listeners.ToList().ForEach(call => call());
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Button : Behaviour, IPointerClickHandler
    {
        public UnityEvent onClick { get; } = new UnityEvent();
        public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : Behaviour
    {
        public int value;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public GameObject pointerDrag;
        public Vector2 delta;
        public Vector2 position;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler { void OnDrop(PointerEventData eventData); }

    /// <summary>
    /// The pointer: an event goes to the handlers of an active object that are enabled; a click or
    /// drop bubbles up from the object hit to the first one that handles it, and a CanvasGroup
    /// that does not block raycasts lets the pointer pass through its objects.
    /// </summary>
    public static class EventSystem
    {
        public static void Click(GameObject target, Vector2 position)
        {
            Input.mousePosition = position;
            var data = new PointerEventData { position = position };
            Send<IPointerClickHandler>(HandlerOf<IPointerClickHandler>(target), h => h.OnPointerClick(data));
        }

        /// <summary>
        /// Presses on source, moves the pointer by delta and releases it over target (null: over
        /// nothing).
        /// </summary>
        public static void Drag(GameObject source, GameObject target, Vector2 delta)
        {
            var data = new PointerEventData { position = source.transform.position, pointerDrag = HandlerOf<IDragHandler>(source) };
            Input.mousePosition = data.position;
            if (data.pointerDrag == null) return;
            Send<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
            data.delta = delta;
            data.position += delta;
            Input.mousePosition = data.position;
            Send<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
            Send<IDropHandler>(HandlerOf<IDropHandler>(target), h => h.OnDrop(data));
            Send<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
        }

        static IEnumerable<T> Handlers<T>(GameObject go) =>
            go.GetComponents<T>().Where(h => go.activeInHierarchy && (!(h is Behaviour b) || b.enabled));

        static void Send<T>(GameObject go, Action<T> call)
        {
            if (go != null) Handlers<T>(go).ToList().ForEach(call);
        }

        static GameObject HandlerOf<T>(GameObject hit)
        {
            if (hit == null) return null;
            for (Transform t = hit.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.blocksRaycasts) return null;
            }
            for (Transform t = hit.transform; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
            }
            return null;
        }
    }
}

// Stand-in of UnityEngine.EventSystems (pointer handlers and event data) plus the host helper Pointer that plays a user's pointer.
using System;
using System.Linq;
using Lean.Gui;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    /// <summary>
    /// Only position and pressPosition exist here and the constructor takes no argument, whereas
    /// Unity's PointerEventData is built from an EventSystem and also carries the button, the delta
    /// and the raycast results.
    /// </summary>
    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public static class Pointer
    {
        // A click as the event system delivers it: to the nearest clickable object from go upward.
        public static void Click(GameObject go)
        {
            var target = Handler(go, g => g.GetComponent<Button>() || g.GetComponent<LeanButton>() || IsToggle(g.GetComponent<LeanToggle>()));
            if (target == null) return;
            var leanButton = target.GetComponent<LeanButton>();
            if (leanButton && !(leanButton.interactable && leanButton.isActiveAndEnabled)) return;
            var button = target.GetComponent<Button>();
            if (button && button.interactable && button.isActiveAndEnabled) button.onClick.Invoke();
            if (leanButton) leanButton.OnClick.Invoke();
            var toggle = target.GetComponent<LeanToggle>();
            if (IsToggle(toggle) && toggle.isActiveAndEnabled) toggle.Toggle();
        }

        public static void Down(GameObject go, Vector2 screenPosition) =>
            Send<IPointerDownHandler>(go, screenPosition, (h, e) => h.OnPointerDown(e));

        public static void Drag(GameObject go, Vector2 screenPosition) =>
            Send<IDragHandler>(go, screenPosition, (h, e) => h.OnDrag(e));

        static bool IsToggle(LeanToggle t) => t && !(t is LeanWindow);

        static void Send<T>(GameObject go, Vector2 position, Action<T, PointerEventData> send)
        {
            var target = Handler(go, g => g.GetComponents<MonoBehaviour>().Any(c => c is T && c.isActiveAndEnabled));
            if (target == null) return;
            var data = new PointerEventData { position = position, pressPosition = position };
            foreach (var h in target.GetComponents<MonoBehaviour>().Where(c => c is T && c.isActiveAndEnabled).Cast<T>().ToArray())
                send(h, data);
        }

        static GameObject Handler(GameObject go, Func<GameObject, bool> handles)
        {
            if (!go || !go.activeInHierarchy) return null;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group && group.enabled && !(group.blocksRaycasts && group.interactable)) return null;
            }
            for (var t = go.transform; t != null; t = t.parent)
                if (handles(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}

// Stand-in for Unity (stubs/): the EventSystem, its UI raycast and event delivery (pointer click).
// The raycast lists active, enabled Graphics with raycastTarget whose screen rectangle holds the
// point, topmost first, skipping those an ICanvasRaycastFilter on them or their parents refuses.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        /// <summary>Screen position of the pointer.</summary>
        public Vector2 position { get; set; }
        public int pointerId { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        private static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler =
            (handler, eventData) => handler.OnPointerClick((PointerEventData)eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler => s_PointerClickHandler;

        /// <summary>Calls the functor on every active, enabled T component of target; true if there was one.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = new List<T>();
            foreach (Component c in target.transform.GetComponents<Component>())
                if (c is T handler && CanReceive(c))
                    handlers.Add(handler);
            foreach (T handler in handlers)
            {
                // As in Unity, a throwing handler is logged (EngineHost.Exceptions) and the event still counts.
                try { functor(handler, eventData); }
                catch (System.Exception e) { EngineHost.LogException(e); }
            }
            return handlers.Count > 0;
        }

        /// <summary>The object itself or the nearest parent with an active, enabled T component.</summary>
        internal static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                foreach (Component c in t.GetComponents<Component>())
                    if (c is T && CanReceive(c))
                        return t.gameObject;
            return null;
        }

        private static bool CanReceive(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Enabled = new List<EventSystem>();

        static EventSystem()
        {
            EngineHost.OnReset += () => s_Enabled.Clear();
        }

        /// <summary>The enabled EventSystem (the first one enabled, while it stays enabled).</summary>
        public static EventSystem current => s_Enabled.Count > 0 ? s_Enabled[0] : null;

        private void OnEnable()
        {
            if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
        }

        private void OnDisable() => s_Enabled.Remove(this);

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Raycast(eventData.position, raycastResults);
        }

        /// <summary>True when the UI raycast at the mouse position finds anything.</summary>
        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            Raycast(Input.mousePosition, results);
            return results.Count > 0;
        }

        /// <summary>
        /// Draw order: sorting canvases (roots, and nested ones with overrideSorting) with overlay ones
        /// above the rest, then by sortingOrder, then creation order; each drawn depth-first (parents
        /// before children, later siblings later). The last drawn is on top and comes first.
        /// </summary>
        internal static void Raycast(Vector2 screenPoint, List<RaycastResult> results)
        {
            var drawn = new List<Graphic>();
            var layers = new List<Canvas>();
            foreach (Canvas layer in SortingCanvases())
            {
                int from = drawn.Count;
                Collect(layer.transform, layer, drawn);
                for (int i = from; i < drawn.Count; i++) layers.Add(layer);
            }

            for (int i = drawn.Count - 1; i >= 0; i--)
            {
                Graphic g = drawn[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled) continue;
                Canvas root = RootOf(layers[i]);
                Camera cam = root.renderMode == RenderMode.ScreenSpaceOverlay ? null
                    : root.worldCamera != null ? root.worldCamera : Camera.main;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screenPoint, cam)) continue;
                if (!FiltersAllow(g.transform, screenPoint, cam)) continue;
                results.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }

        /// <summary>Bottom first.</summary>
        private static List<Canvas> SortingCanvases()
        {
            var list = new List<Canvas>();
            foreach (Canvas c in Object.FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                if (c.isActiveAndEnabled && (c.overrideSorting || RootOf(c) == c))
                    list.Add(c);
            list.Sort((a, b) =>
            {
                int byMode = IsOverlay(a).CompareTo(IsOverlay(b));
                if (byMode != 0) return byMode;
                int byOrder = a.sortingOrder.CompareTo(b.sortingOrder);
                return byOrder != 0 ? byOrder : a.GetInstanceID().CompareTo(b.GetInstanceID());
            });
            return list;
        }

        private static bool IsOverlay(Canvas c) => RootOf(c).renderMode == RenderMode.ScreenSpaceOverlay;

        /// <summary>The topmost active, enabled canvas at or above c.</summary>
        private static Canvas RootOf(Canvas c)
        {
            Canvas root = c;
            for (Transform p = c.transform.parent; p != null; p = p.parent)
                foreach (Canvas above in p.GetComponents<Canvas>())
                    if (above.isActiveAndEnabled) root = above;
            return root;
        }

        private static void Collect(Transform t, Canvas layer, List<Graphic> drawn)
        {
            if (!t.gameObject.activeInHierarchy) return;
            if (t != layer.transform)
                foreach (Canvas c in t.GetComponents<Canvas>())
                    if (c.isActiveAndEnabled && c.overrideSorting) return; // drawn as its own layer
            drawn.AddRange(t.GetComponents<Graphic>());
            for (int i = 0; i < t.childCount; i++)
                Collect(t.GetChild(i), layer, drawn);
        }

        private static bool FiltersAllow(Transform t, Vector2 screenPoint, Camera cam)
        {
            for (; t != null; t = t.parent)
                foreach (Component c in t.GetComponents<Component>())
                {
                    if (!(c is ICanvasRaycastFilter filter)) continue;
                    if (c is Behaviour b && !b.enabled) continue;
                    if (!filter.IsRaycastLocationValid(screenPoint, cam)) return false;
                }
            return true;
        }
    }
}

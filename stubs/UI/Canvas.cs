// Stand-in for Unity (stubs/): Canvas, RenderMode, CanvasGroup, CanvasRenderer, ICanvasRaycastFilter.
// No rendering: a canvas only decides how its rectangles map to the screen and the raycast order
// (overlay canvases above the others, then by sortingOrder, then later-created on top).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_WorldCamera;
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private int m_SortingOrder;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get => m_WorldCamera; set => m_WorldCamera = value; }

        /// <summary>A nested canvas with this set sorts by its own sortingOrder, as a root canvas does.</summary>
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        /// <summary>The screen area the canvas draws to: the whole screen.</summary>
        public Rect pixelRect => new Rect(0f, 0f, EngineHost.ScreenWidth, EngineHost.ScreenHeight);

        public static void ForceUpdateCanvases() { }
    }

    /// <summary>Keeps its alpha only.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }

    public sealed class CanvasRenderer : Component { }

    /// <summary>A component on a graphic or its parents that can refuse a UI raycast at a point.</summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

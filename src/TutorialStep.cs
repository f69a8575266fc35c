/*
 * Describes one tutorial step as a hole RectTransform, an optional hint panel and whether the
 * screen is dimmed. When enabled, the step shows its hint, can hide the hole's own Image, and
 * moves the hole over a target. GetHoleRadiusPixels exposes the size of the hole.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialStep : MonoBehaviour
{
    [SerializeField] private RectTransform hole;
    [SerializeField] private GameObject hintPanel;
    [SerializeField] private bool alignOnEnable = true;
    [SerializeField] private bool hideHoleGraphic = true;

    [Header("Позиция дырки")]
    [SerializeField] private RectTransform alignTarget;

    [Header("Затемнение")]
    [Tooltip("Если выключено — только панель подсказки, без чёрного фона и дырки.")]
    [SerializeField] private bool showDimOverlay = true;

    public RectTransform Hole => hole;
    public bool ShowDimOverlay => showDimOverlay;

    /// <summary>
    /// Радиус дырки в пикселях canvas (по элементу Hole).
    /// </summary>
    public float GetHoleRadiusPixels()
    {
        if (hole == null)
            return 0f;

        // The layout is rebuilt first so the rect size is current even if the step was just
        // enabled.
        LayoutRebuilder.ForceRebuildLayoutImmediate(hole);
        // The larger side is used, so a 200x80 hole gives a radius of 100.
        float diameter = Mathf.Max(hole.rect.width, hole.rect.height);
        return diameter * 0.5f;
    }

    private void OnEnable()
    {
        if (hintPanel != null)
            hintPanel.SetActive(true);

        if (hideHoleGraphic && hole != null)
        {
            var holeImage = hole.GetComponent<Image>();
            if (holeImage != null)
                holeImage.enabled = false;
        }

        RefreshHole();
    }

    public void RefreshHole()
    {
        if (hole == null)
            return;

        if (alignOnEnable && alignTarget != null)
            AlignHolePositionToTarget(alignTarget);
    }

    public void AlignHoleToTarget(RectTransform target)
    {
        if (hole == null || target == null)
            return;

        AlignHolePositionToTarget(target);
    }

    private void AlignHolePositionToTarget(RectTransform target)
    {
        var corners = new Vector3[4];
        target.GetWorldCorners(corners);
        Vector3 worldCenter = (corners[0] + corners[2]) * 0.5f;

        // The hole's parent serves as the space for the local point, so without a RectTransform
        // parent the hole is not moved.
        RectTransform canvasRect = hole.parent as RectTransform;
        if (canvasRect == null)
            return;

        Canvas canvas = hole.GetComponentInParent<Canvas>();
        Camera cam = null;
        // Overlay canvases convert with a null camera; other render modes need the canvas camera
        // or the point lands in the wrong place.
        if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            cam = canvas.worldCamera;

        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(cam, worldCenter);

        // If the point cannot be mapped into the parent rect, the hole keeps its previous
        // position.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPoint, cam, out var localPoint))
            hole.anchoredPosition = localPoint;
    }
}

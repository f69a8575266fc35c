using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Prepares a slot's "Panel" for use as a hover tooltip.
/// </summary>
public static class HoverDescriptionPanelFactory
{
    /// <summary>
    /// Above the inventory canvas, so a tooltip is never covered by the neighbouring slots.
    /// </summary>
    private const int HoverSortingOrder = 100;

    /// <summary>
    /// Hides the panel until a hover shows it, keeps its graphics from catching raycasts and gives
    /// it its own sorting canvas. Every step only sets values, so a second call changes nothing.
    /// </summary>
    public static void PrepareForHover(GameObject panel)
    {
        if (panel == null)
            return;

        panel.SetActive(false);

        foreach (Graphic graphic in panel.GetComponentsInChildren<Graphic>(true))
            graphic.raycastTarget = false;

        Canvas canvas = panel.GetComponent<Canvas>();
        if (canvas == null)
            canvas = panel.AddComponent<Canvas>();

        canvas.overrideSorting = true;
        canvas.sortingOrder = HoverSortingOrder;
    }
}

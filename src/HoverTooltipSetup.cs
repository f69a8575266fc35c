/*
 * Turns an item object into a hover-tooltip target. It removes HoverDescriptionTrigger and
 * HoverDescriptionObject, adds or reuses a DiscardedObject, and binds it to a child named Panel.
 * If the item has no such child, one is cloned from the template, prepared by
 * HoverDescriptionPanelFactory and then bound. DisableLabelRaycasts is a separate pass over the
 * labels inside that Panel.
 */
using UnityEngine;

/// <summary>
/// Использует тот же <see cref="HoverDescriptionPanelFactory"/> и общий префаб <c>Panel</c>, что и скроллы/ингредиенты.
/// </summary>
public static class HoverTooltipSetup
{
    public static bool TryApply(
        GameObject itemRoot,
        string title,
        string description,
        GameObject panelTemplate,
        bool highlight = false,
        bool dragScrollToWorldOnClick = true)
    {
        if (itemRoot == null)
            return false;

        // Object.Destroy is deferred to the end of the frame, so the removed components still
        // exist for the rest of this call.
        var mouseReceiver = itemRoot.GetComponent<HoverDescriptionTrigger>();
        if (mouseReceiver != null)
            Object.Destroy(mouseReceiver);

        var legacyDescription = itemRoot.GetComponent<HoverDescriptionObject>();
        if (legacyDescription != null)
            Object.Destroy(legacyDescription);

        // An existing DiscardedObject is reused, so calling TryApply again on the same item
        // reconfigures it instead of stacking components.
        var hover = itemRoot.GetComponent<DiscardedObject>();
        if (hover == null)
            hover = itemRoot.AddComponent<DiscardedObject>();

        EnsurePanel(itemRoot, hover, panelTemplate);
        hover.SetDragScrollToWorldOnClick(dragScrollToWorldOnClick);
        hover.SetHighlightEnabled(highlight);
        hover.SetDescription(title, description);
        // Only a null item returns false; true is returned even when no panel could be found or
        // cloned.
        return true;
    }

    /// <summary>Отключает raycast у подписей внутри <c>Panel</c>, кроме InkCount.</summary>
    public static void DisableLabelRaycasts(GameObject itemRoot)
    {
        if (itemRoot == null)
            return;

        Transform panel = itemRoot.transform.Find("Panel");
        // Inactive labels are included. Any label named InkCount is skipped, and labels outside
        // Panel keep their raycast setting, as do all labels when there is no Panel.
        var labels = itemRoot.GetComponentsInChildren<TMPro.TMP_Text>(true);
        for (int i = 0; i < labels.Length; i++)
        {
            var label = labels[i];
            if (label.transform.name == "InkCount")
                continue;
            if (panel != null && label.transform.IsChildOf(panel))
                label.raycastTarget = false;
        }
    }

    private static void EnsurePanel(GameObject itemRoot, DiscardedObject hover, GameObject panelTemplate)
    {
        // Transform.Find with a plain name looks only at direct children, so a Panel nested deeper
        // is not reused and a new one is cloned.
        Transform panel = itemRoot.transform.Find("Panel");
        if (panel == null)
        {
            GameObject created = ClonePanelFromTemplate(panelTemplate, itemRoot.transform);
            if (created == null)
                return;
            panel = created.transform;
        }

        HoverDescriptionPanelFactory.PrepareForHover(panel.gameObject);
        hover.BindTooltipPanel(panel.gameObject);
    }

    private static GameObject ClonePanelFromTemplate(GameObject templateRoot, Transform parent)
    {
        if (templateRoot == null || parent == null)
            return null;

        Transform templatePanel = templateRoot.transform.Find("Panel");
        if (templatePanel == null)
        {
            // The template may either contain a Panel child or be the Panel itself.
            if (templateRoot.name == "Panel")
                templatePanel = templateRoot.transform;
            else
                return null;
        }

        GameObject clone = Object.Instantiate(templatePanel.gameObject, parent);
        // Instantiate appends (Clone) to the name; renaming keeps later Find("Panel") lookups on
        // this item working.
        clone.name = "Panel";
        clone.SetActive(false);
        return clone;
    }
}

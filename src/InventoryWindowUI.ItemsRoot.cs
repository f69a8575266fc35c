using UnityEngine;
using UnityEngine.UI;

public partial class InventoryWindowUI
{
    /// <summary>
    /// Fills only references left unassigned: the ScrollRect under the area (the area itself
    /// included), then its content as the items root. Nothing happens without an area.
    /// </summary>
    private void ResolveItemsRoot(ref RectTransform itemsRoot, ref ScrollRect scrollRect, GameObject area)
    {
        if (area == null)
            return;

        if (scrollRect == null)
            scrollRect = area.GetComponentInChildren<ScrollRect>(true);

        if (itemsRoot == null && scrollRect != null)
            itemsRoot = scrollRect.content;
    }
}

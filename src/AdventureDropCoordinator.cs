/*
 * Decides where a dragged scroll or resource ends up when it is released: handed to the encounter
 * drop zone, put back into the inventory, or left in the world. The two public entry points drop
 * calls whose item or item data is null, then pass exactly one of scroll or resource to
 * ReleaseItem. ReleaseItem tests its cases in a fixed order: a drop-zone hit goes to the manager,
 * a hit on other UI goes back to the inventory, then the manager's rule for missed drops applies.
 * Only if none of these match does a resource get its physics back.
 */
using UnityEngine;

/// <summary>
/// Releases an inventory item (scroll or resource) after a UI drag ends.
/// </summary>
public static class AdventureDropCoordinator
{
    public static void ReleaseScroll(WorldScroll2D scroll, Vector3 worldItemPosition)
    {
        if (scroll == null || scroll.ScrollData == null) return;
        // Passing a null resource is what makes ReturnToInventory add this item as a scroll.
        ReleaseItem(scroll.gameObject, scroll.ScrollData, null, worldItemPosition);
    }

    public static void ReleaseResource(WorldResource2D resource, Vector3 worldItemPosition)
    {
        if (resource == null || resource.ResourceData == null) return;
        ReleaseItem(resource.gameObject, null, resource.ResourceData, worldItemPosition);
    }

    private static void ReleaseItem(GameObject itemObject, Scroll scroll, Resource resource, Vector3 worldItemPosition)
    {
        AdventureManager manager = AdventureManager.Instance;
        AdventureEncounterDropZone dropZone = manager != null ? manager.EncounterDropZone : null;

        // The true flag makes the zone test the item's own position as well as the mouse.
        if (dropZone != null && dropZone.AcceptsDrop(worldItemPosition, true))
        {
            if (manager != null && manager.TryHandleDropOnZone(scroll, resource, itemObject))
                return;

            // If the zone was hit but the manager declines the item, it goes back to the inventory
            // instead of staying in the world.
            ReturnToInventory(scroll, resource, itemObject);
            return;
        }

        if (InventoryDropZone.IsPointerOverUI())
        {
            ReturnToInventory(scroll, resource, itemObject);
            return;
        }

        if (ShouldReturnToInventoryOnMiss(manager))
        {
            ReturnToInventory(scroll, resource, itemObject);
            return;
        }

        // A scroll that reaches this point gets no further handling.
        if (resource != null)
            RestoreResourcePhysics(itemObject);
    }

    private static bool ShouldReturnToInventoryOnMiss(AdventureManager manager)
    {
        if (manager == null)
            return false;

        // During exploration a miss always sends the item back, whatever the manager's other rule
        // says.
        return manager.ShouldReturnItemToInventoryOnMissedDrop() || manager.IsExplorationActive;
    }

    private static void ReturnToInventory(Scroll scroll, Resource resource, GameObject itemObject)
    {
        if (Inventory.Instance == null || itemObject == null)
            return;

        if (scroll != null)
            Inventory.Instance.AddScroll(scroll);
        else if (resource != null)
            Inventory.Instance.AddResource(resource);

        // The world object is destroyed only after the item has been added, and stays put when no
        // Inventory exists.
        Object.Destroy(itemObject);
    }

    private static void RestoreResourcePhysics(GameObject itemObject)
    {
        if (itemObject == null)
            return;

        Rigidbody2D rb = itemObject.GetComponent<Rigidbody2D>();
        if (rb == null)
            return;

        // Gravity and collisions move the resource again, and it is allowed to spin.
        rb.isKinematic = false;
        rb.freezeRotation = false;
    }
}

/*
 * Places an inventory window inside the encounter panel and tidies the panel's older layout around
 * it. Awake runs a fixed sequence: it caches two legacy shelf children by name, creates the window
 * from the prefab if none is assigned, can hide the shelves, registers the window with the
 * Inventory singleton, and can hide the header stat labels. Every enable switches the window back
 * to its scrolls panel. The prefab is only read during Awake, so Configure changes the window only
 * if it runs before that.
 */
using UnityEngine;

/// <summary>
/// Reposts <see cref="InventoryWindowUI"/> inside AdventureEncounterPanel.
/// Replaces the old 3-row shelf under Image with compact scroll rows.
/// </summary>
[DisallowMultipleComponent]
public class AdventureEncounterInventoryUI : MonoBehaviour
{
    [SerializeField] private GameObject inventoryWindowPrefab;
    [SerializeField] private InventoryWindowUI inventoryWindow;
    [SerializeField] private RectTransform windowParent;
    [SerializeField] private bool hideLegacyShelves;
    [SerializeField] private bool hideHeaderStats = true;

    private GameObject legacyScrollsShelf;
    private GameObject legacyResourcesShelf;
    /// <summary>
    /// Prevents the window from being registered with the Inventory more than once.
    /// </summary>
    private bool boundToInventory;

    private void Awake()
    {
        CacheLegacyShelves();
        // This must run before BindToInventory and HideHeaderIfNeeded, because both do nothing
        // without inventoryWindow.
        EnsureInventoryWindow();
        HideLegacyShelves();
        BindToInventory();
        HideHeaderIfNeeded();
    }

    private void OnEnable()
    {
        // Awake runs before OnEnable, so on the first enable the window already exists.
        RefreshInventoryView();
    }

    /// <summary>Default view is scrolls; resources toggle stays on the window.</summary>
    public void RefreshInventoryView()
    {
        if (inventoryWindow == null)
            return;

        inventoryWindow.ShowScrollsPanel();
    }

    public void Configure(GameObject windowPrefab)
    {
        if (windowPrefab != null)
            inventoryWindowPrefab = windowPrefab;
    }

    private void CacheLegacyShelves()
    {
        if (legacyScrollsShelf == null)
        {
            // Transform.Find with a plain name only checks direct children, and the name must
            // match exactly.
            Transform shelf = transform.Find("Image (1)");
            if (shelf != null)
                legacyScrollsShelf = shelf.gameObject;
        }

        if (legacyResourcesShelf == null)
        {
            Transform shelf = transform.Find("Image (2)");
            if (shelf != null)
                legacyResourcesShelf = shelf.gameObject;
        }
    }

    private void EnsureInventoryWindow()
    {
        if (inventoryWindow != null)
            return;

        if (inventoryWindowPrefab == null)
        {
            Debug.LogWarning("AdventureEncounterInventoryUI: assign inventory window prefab.", this);
            return;
        }

        // Without windowParent, the window is created directly under this object.
        Transform parent = windowParent != null ? windowParent : transform;
        GameObject instance = Instantiate(inventoryWindowPrefab, parent);
        StretchFull(instance.GetComponent<RectTransform>());
        inventoryWindow = instance.GetComponent<InventoryWindowUI>();

        if (inventoryWindow == null)
        {
            Debug.LogWarning("AdventureEncounterInventoryUI: prefab has no InventoryWindowUI.", this);
        }
    }

    private void HideLegacyShelves()
    {
        if (!hideLegacyShelves)
            return;

        if (legacyScrollsShelf != null)
            legacyScrollsShelf.SetActive(false);
        if (legacyResourcesShelf != null)
            legacyResourcesShelf.SetActive(false);
    }

    private void BindToInventory()
    {
        if (inventoryWindow == null || boundToInventory)
            return;

        // The null-conditional call skips registration when no Inventory singleton exists.
        Inventory.Instance?.BindEncounterInventoryWindow(inventoryWindow);
        boundToInventory = true;
    }

    private void HideHeaderIfNeeded()
    {
        if (!hideHeaderStats || inventoryWindow == null)
            return;

        // Panel must be a direct child of the window root, and the labels must be direct children
        // of Panel.
        Transform panel = inventoryWindow.transform.Find("Panel");
        if (panel == null)
            return;

        SetInactiveIfFound(panel, "DayText (TMP)");
        SetInactiveIfFound(panel, "MoneyText");
        SetInactiveIfFound(panel, "ReputationText");
    }

    private static void SetInactiveIfFound(Transform parent, string childName)
    {
        Transform child = parent.Find(childName);
        if (child != null)
            child.gameObject.SetActive(false);
    }

    private static void StretchFull(RectTransform rect)
    {
        if (rect == null)
            return;

        // Anchors at the parent's corners with zero offsets make the rect exactly fill its parent.
        // The scale and position are then reset so the window lines up with the parent.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.localScale = Vector3.one;
        rect.anchoredPosition = Vector2.zero;
    }
}

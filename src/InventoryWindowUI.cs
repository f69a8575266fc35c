/*
 * Builds and drives an inventory window with two tabs, scrolls and resources, each a scroll area
 * whose content root is filled with generated shelf rows of item slots. EnsureInitialized has to
 * run before the rest: Awake, OnEnable and the public entry points call it to fill unassigned
 * fields by searching the hierarchy by name and to hook the tab buttons once. Callers rebuild the
 * shelves for an item count, then ask for slots by index and parent spawned items to them.
 * PopulateResources runs that whole path for resources itself. Each rebuild replaces the slot
 * lists and destroys the old shelves together with their slots.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;


public partial class InventoryWindowUI : MonoBehaviour
{
    private enum InventoryTab
    {
        Scrolls,
        Resources
    }

    [Header("Tabs")]
    [SerializeField] private GameObject scrollsScrollArea;
    [SerializeField] private GameObject resourcesScrollArea;
    [SerializeField] private Button scrollsTabButton;
    [SerializeField] private Button resourcesTabButton;

    [Header("Scrolls")]
    [SerializeField] private GameObject scrollPrefab;
    [Tooltip("Content Scroll Area — ряды предметов и полки под ними.")]
    [SerializeField] private RectTransform scrollsItemsRoot;
    [SerializeField] private ScrollRect scrollsScrollRect;

    [Header("Resources")]
    [SerializeField] private RectTransform resourcesItemsRoot;
    [SerializeField] private ScrollRect resourcesScrollRect;
    [SerializeField] private GameObject resourceEntryPrefab;

    [Header("Shelves")]
    [SerializeField] private Sprite shelfSprite;
    /// <summary>
    /// Values below 1 are treated as 1, both when counting shelves and when creating slots per
    /// shelf.
    /// </summary>
    [SerializeField] private int itemsPerShelf = 3;
    /// <summary>
    /// Full height of one shelf row. The items area gets this minus shelfGraphicHeight, so with the
    /// defaults it gets 140 - 27 = 113.
    /// </summary>
    [SerializeField] private float shelfRowHeight = 140f;
    [SerializeField] private float shelfGraphicHeight = 27f;
    /// <summary>
    /// Only applies when the item count is zero or less. Any positive count uses the computed shelf
    /// count even if it is smaller.
    /// </summary>
    [SerializeField] private int minShelfRows = 1;
    [SerializeField] private float shelfHorizontalPadding = 16f;
    [SerializeField] private float itemSlotWidth = 90f;
    [SerializeField] private float itemSlotHeight = 100f;

    [Header("Header")]
    [SerializeField] private TMP_Text dayText;
    [SerializeField] private TMP_Text moneyText;
    [SerializeField] private TMP_Text reputationText;
    /// <summary>
    /// When true, SetDay shows a zero-based index as one-based.
    /// </summary>
    [SerializeField] private bool dayDisplayOneBased = true;

    /// <summary>
    /// Guards the one-time tab button listener registration in EnsureInitialized.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Shelf rows and slots are kept per tab. Slot lists are in shelf order, then left to right, so
    /// slot index i sits on shelf i / itemsPerShelf.
    /// </summary>
    private readonly List<GameObject> scrollShelfBlocks = new List<GameObject>();
    private readonly List<GameObject> resourceShelfBlocks = new List<GameObject>();
    private readonly List<RectTransform> scrollItemSlots = new List<RectTransform>();
    private readonly List<RectTransform> resourceItemSlots = new List<RectTransform>();

    public GameObject ScrollPrefab => scrollPrefab;
    public TMP_Text MoneyText => moneyText;
    public TMP_Text ReputationText => reputationText;

    public void ShowScrollsPanel()
    {
        EnsureInitialized();
        ShowTab(InventoryTab.Scrolls);
    }

    public void ShowResourcesPanel()
    {
        EnsureInitialized();
        ShowTab(InventoryTab.Resources);
    }

    /// <summary>
    /// Resets a spawned resource to the centre of its parent at the fixed slot size, and activates
    /// it in case the prefab was saved inactive.
    /// </summary>
    public void ConfigureSpawnedResource(GameObject resourceInstance)
    {
        if (resourceInstance == null) return;
        resourceInstance.SetActive(true);
        RectTransform rt = resourceInstance.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.localScale = Vector3.one;
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(itemSlotWidth, itemSlotHeight);
        }

        // Only a direct child named "Panel" is prepared for hover. Instances without one are left
        // as they are.
        var panel = resourceInstance.transform.Find("Panel");
        if (panel != null)
            HoverDescriptionPanelFactory.PrepareForHover(panel.gameObject);
    }

    /// <summary>
    /// Does the same centring and sizing as ConfigureSpawnedResource, and also turns off nested
    /// canvases.
    /// </summary>
    public void ConfigureSpawnedScroll(GameObject scrollInstance)
    {
        if (scrollInstance == null) return;
        scrollInstance.SetActive(true);
        RectTransform rt = scrollInstance.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.localScale = Vector3.one;
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(itemSlotWidth, itemSlotHeight);
        }

        // Inactive children are included. The instance's own canvas and any canvas on an object
        // named "Panel" stay enabled, and all others are disabled.
        foreach (var c in scrollInstance.GetComponentsInChildren<Canvas>(true))
        {
            if (c.gameObject != scrollInstance && c.gameObject.name != "Panel")
                c.enabled = false;
        }

        var panel = scrollInstance.transform.Find("Panel");
        if (panel != null)
            HoverDescriptionPanelFactory.PrepareForHover(panel.gameObject);
    }

    private void Awake()
    {
        EnsureInitialized();
    }

    private void OnEnable()
    {
        EnsureInitialized();
        ShowTab(InventoryTab.Scrolls);
    }

    /// <summary>
    /// Reference resolution runs on every call, so fields that are still null get another lookup
    /// each time. Listener registration happens only on the first call.
    /// </summary>
    public void EnsureInitialized()
    {
        ResolveReferences();

        if (initialized)
            return;

        if (scrollsTabButton != null)
            scrollsTabButton.onClick.AddListener(() => ShowTab(InventoryTab.Scrolls));

        if (resourcesTabButton != null)
            resourcesTabButton.onClick.AddListener(() => ShowTab(InventoryTab.Resources));

        initialized = true;
    }

    /// <summary>
    /// With dayDisplayOneBased, index 0 shows "1" and index 4 shows "5". Otherwise the index is
    /// shown as is. Nothing happens without a day text.
    /// </summary>
    public void SetDay(int dayIndex)
    {
        if (dayText == null) return;
        int display = dayDisplayOneBased ? dayIndex + 1 : dayIndex;
        dayText.text = display.ToString();
    }

    public void RebuildScrollShelves(int itemCount)
    {
        EnsureInitialized();
        RebuildLayout(scrollsItemsRoot, scrollShelfBlocks, scrollItemSlots, itemCount, "Scrolls");
    }

    public void RebuildResourceShelves(int itemCount)
    {
        EnsureInitialized();
        RebuildLayout(resourcesItemsRoot, resourceShelfBlocks, resourceItemSlots, itemCount, "Resources");
    }

    /// <summary>
    /// An out-of-range index returns the content root instead of a slot, so an item still gets a
    /// parent. For example, index 9 with 9 slots (0..8) falls back to the root.
    /// </summary>
    public RectTransform GetScrollSlot(int index)
    {
        if (index < 0 || index >= scrollItemSlots.Count)
            return scrollsItemsRoot;
        return scrollItemSlots[index];
    }

    public RectTransform GetResourceSlot(int index)
    {
        if (index < 0 || index >= resourceItemSlots.Count)
            return resourcesItemsRoot;
        return resourceItemSlots[index];
    }

    /// <summary>
    /// Destroy is deferred, so the removed children stay under their slots until the end of the
    /// frame.
    /// </summary>
    public void ClearResourceEntries()
    {
        foreach (RectTransform slot in resourceItemSlots)
        {
            if (slot == null) continue;
            for (int i = slot.childCount - 1; i >= 0; i--)
                Destroy(slot.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Makes two passes over the entries with the same filter, so the shelves are sized for exactly
    /// the entries that get instantiated. An entry is shown only with a non-null resource and a
    /// count above zero. The prefab passed in is used, not the serialized resourceEntryPrefab
    /// field.
    /// </summary>
    public void PopulateResources(IReadOnlyList<ResourceEntry> entries, GameObject entryPrefab)
    {
        EnsureInitialized();
        ClearResourceEntries();

        int visibleCount = 0;
        if (entries != null)
        {
            foreach (var entry in entries)
            {
                if (entry != null && entry.resource != null && entry.count > 0)
                    visibleCount++;
            }
        }

        // Shelves are rebuilt even when no prefab is given, so empty slots still appear.
        RebuildResourceShelves(visibleCount);

        if (entries == null || entryPrefab == null)
            return;

        int slotIndex = 0;
        foreach (var entry in entries)
        {
            if (entry == null || entry.resource == null || entry.count <= 0)
                continue;

            // slotIndex advances only for shown entries, so skipped entries leave no gaps. Three
            // valid entries out of five fill slots 0, 1 and 2.
            RectTransform slotRoot = GetResourceSlot(slotIndex++);
            GameObject instance = Instantiate(entryPrefab, slotRoot);
            // Unlike ConfigureSpawnedResource, this centres the entry but keeps the prefab's own
            // size.
            ConfigureSlotChild(instance);

            var entryUi = instance.GetComponent<InventoryResourceEntryUI>();
            if (entryUi != null)
                entryUi.SetData(entry.resource, entry.count);
        }
    }

    private void ShowTab(InventoryTab tab)
    {
        bool showScrolls = tab == InventoryTab.Scrolls;

        if (scrollsScrollArea != null)
            scrollsScrollArea.SetActive(showScrolls);
        if (resourcesScrollArea != null)
            resourcesScrollArea.SetActive(!showScrolls);

        // The button for the visible tab is hidden and the other one is shown, so one button
        // always switches to the tab that is not shown.
        UpdateTabButtonVisibility(showScrolls);
    }

    private void UpdateTabButtonVisibility(bool scrollsTabActive)
    {
        if (scrollsTabButton != null)
            scrollsTabButton.gameObject.SetActive(!scrollsTabActive);
        if (resourcesTabButton != null)
            resourcesTabButton.gameObject.SetActive(scrollsTabActive);
    }

    /// <summary>
    /// Only fields still null are looked up, so inspector assignments win. Without a direct child
    /// named "Panel" the method returns before any lookup, and the buttons stay unresolved too.
    /// </summary>
    private void ResolveReferences()
    {
        Transform panel = transform.Find("Panel");
        if (panel == null)
            return;

        if (dayText == null)
        {
            Transform dayTransform = panel.Find("DayText (TMP)");
            if (dayTransform != null)
                dayText = dayTransform.GetComponent<TMP_Text>();
        }

        if (moneyText == null)
        {
            Transform moneyTransform = panel.Find("MoneyText");
            if (moneyTransform != null)
                moneyText = moneyTransform.GetComponent<TMP_Text>();
        }

        if (reputationText == null)
        {
            Transform reputationTransform = panel.Find("ReputationText");
            if (reputationTransform != null)
                reputationText = reputationTransform.GetComponent<TMP_Text>();
        }

        // Buttons are found by object name anywhere under this object, not only under the panel.
        if (scrollsTabButton == null)
            scrollsTabButton = FindButton("Button");

        if (resourcesTabButton == null)
            resourcesTabButton = FindButton("Button (1)");

        if (scrollsScrollArea == null)
        {
            // The first name is tried first, and the second is used only when the first is
            // missing.
            Transform area = panel.Find("ScrollArea") ?? panel.Find("ScrollsScrollArea");
            if (area != null)
                scrollsScrollArea = area.gameObject;
        }

        if (resourcesScrollArea == null)
        {
            Transform area = panel.Find("ResourcesScrollArea") ?? panel.Find("ScrollArea (1)");
            if (area != null)
                resourcesScrollArea = area.gameObject;
        }

        // Each area is passed with its root and scroll-rect fields by reference, so the call can
        // assign those fields.
        ResolveItemsRoot(ref scrollsItemsRoot, ref scrollsScrollRect, scrollsScrollArea);
        ResolveItemsRoot(ref resourcesItemsRoot, ref resourcesScrollRect, resourcesScrollArea);

        // The shelf sprite is taken from the scrolls content root only. It is used for the shelves
        // of both tabs.
        if (shelfSprite == null && scrollsItemsRoot != null)
            shelfSprite = FindShelfSpriteInChildren(scrollsItemsRoot);
    }

    private void ConfigureSlotChild(GameObject instance)
    {
        if (instance == null) return;
        var rt = instance.GetComponent<RectTransform>();
        if (rt == null) return;
        rt.localScale = Vector3.one;
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Makes two passes over every Image under the root, including inactive ones. A sprite whose
    /// name contains the given text wins; otherwise the first image with any sprite is used;
    /// otherwise the result is null.
    /// </summary>
    private static Sprite FindShelfSpriteInChildren(Transform root)
    {
        Image[] images = root.GetComponentsInChildren<Image>(true);
        foreach (Image img in images)
        {
            if (img.sprite != null && img.sprite.name.Contains("inventory_panel_5"))
                return img.sprite;
        }

        foreach (Image img in images)
        {
            if (img.sprite != null)
                return img.sprite;
        }

        return null;
    }

    /// <summary>
    /// Searches this object and all descendants, including inactive ones, in hierarchy order.
    /// Objects with the matching name but no Button are skipped.
    /// </summary>
    private Button FindButton(string objectName)
    {
        foreach (Transform t in GetComponentsInChildren<Transform>(true))
        {
            if (t.name != objectName) continue;
            Button button = t.GetComponent<Button>();
            if (button != null)
                return button;
        }

        return null;
    }

    /// <summary>
    /// Old shelves go to a deferred Destroy and the lists are cleared at once, so GetScrollSlot and
    /// GetResourceSlot only see the new slots right after the call.
    /// </summary>
    private void RebuildLayout(
        RectTransform contentRoot,
        List<GameObject> shelfBlocks,
        List<RectTransform> itemSlots,
        int itemCount,
        string label)
    {
        // With no content root, nothing is destroyed or created, and the existing shelves and slot
        // lists stay as they were.
        if (contentRoot == null)
        {
            Debug.LogWarning($"InventoryWindowUI ({name}): не назначен {label} Items Root (Content).", this);
            return;
        }

        EnsureScrollContentLayout(contentRoot);

        foreach (GameObject shelf in shelfBlocks)
        {
            if (shelf != null)
                Destroy(shelf);
        }

        shelfBlocks.Clear();
        itemSlots.Clear();

        // For example, 7 items at 3 per shelf give 3 shelves and 9 slots, of which 2 stay empty.
        int shelfCount = GetShelfCount(itemCount);
        for (int i = 0; i < shelfCount; i++)
        {
            GameObject shelfBlock = CreateShelfBlock(contentRoot, i);
            shelfBlocks.Add(shelfBlock);

            // Slots are collected from the "Items" child that CreateShelfBlock builds. A block
            // without it adds no slots.
            Transform items = shelfBlock.transform.Find("Items");
            if (items == null) continue;

            for (int j = 0; j < items.childCount; j++)
            {
                if (items.GetChild(j) is RectTransform slot)
                    itemSlots.Add(slot);
            }
        }

        // Forces layout now so slot positions and the content height are valid before callers
        // parent items into the slots in the same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentRoot);
    }

    /// <summary>
    /// Stretches the content across the top of the viewport with a top pivot. The height starts at
    /// zero and the size fitter then sets it to the stacked shelves' preferred height, so the
    /// scroll range follows the shelf count.
    /// </summary>
    private static void EnsureScrollContentLayout(RectTransform contentRoot)
    {
        contentRoot.anchorMin = new Vector2(0f, 1f);
        contentRoot.anchorMax = new Vector2(1f, 1f);
        contentRoot.pivot = new Vector2(0.5f, 1f);
        contentRoot.anchoredPosition = Vector2.zero;
        contentRoot.sizeDelta = new Vector2(0f, 0f);

        GridLayoutGroup grid = contentRoot.GetComponent<GridLayoutGroup>();
        if (grid != null)
        {
            // Removed at once, even in play mode: a deferred Destroy would still hold the object's
            // one layout group when the vertical group is added below.
            DestroyImmediate(grid);
        }

        VerticalLayoutGroup vertical = contentRoot.GetComponent<VerticalLayoutGroup>();
        if (vertical == null)
            vertical = contentRoot.gameObject.AddComponent<VerticalLayoutGroup>();

        vertical.childAlignment = TextAnchor.UpperCenter;
        vertical.spacing = 6f;
        vertical.padding = new RectOffset(0, 0, 4, 8);
        vertical.childControlWidth = true;
        vertical.childControlHeight = true;
        vertical.childForceExpandWidth = true;
        vertical.childForceExpandHeight = false;

        ContentSizeFitter fitter = contentRoot.GetComponent<ContentSizeFitter>();
        if (fitter == null)
            fitter = contentRoot.gameObject.AddComponent<ContentSizeFitter>();

        fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    /// <summary>
    /// Rounds up so a partly filled shelf still gets a row. For example, 4 items at 3 per shelf
    /// gives ceil(1.33) = 2.
    /// </summary>
    private int GetShelfCount(int itemCount)
    {
        if (itemCount <= 0)
            return minShelfRows;
        int perShelf = Mathf.Max(1, itemsPerShelf);
        return Mathf.CeilToInt(itemCount / (float)perShelf);
    }

    /// <summary>
    /// Builds one row: an "Items" strip of itemsPerShelf slots above a "Shelf" image. They stack
    /// bottom-aligned inside a vertical group that is padded horizontally by
    /// shelfHorizontalPadding, rounded to whole pixels.
    /// </summary>
    private GameObject CreateShelfBlock(Transform parent, int index)
    {
        float itemsRowHeight = shelfRowHeight - shelfGraphicHeight;

        var row = new GameObject(
            $"ShelfBlock_{index}",
            typeof(RectTransform),
            typeof(LayoutElement),
            typeof(VerticalLayoutGroup));

        RectTransform rowRect = row.GetComponent<RectTransform>();
        rowRect.SetParent(parent, false);
        rowRect.localScale = Vector3.one;

        LayoutElement rowLayout = row.GetComponent<LayoutElement>();
        rowLayout.minHeight = shelfRowHeight;
        rowLayout.preferredHeight = shelfRowHeight;
        rowLayout.flexibleWidth = 1f;

        VerticalLayoutGroup rowVertical = row.GetComponent<VerticalLayoutGroup>();
        rowVertical.childAlignment = TextAnchor.LowerCenter;
        rowVertical.spacing = 0f;
        rowVertical.padding = new RectOffset(
            Mathf.RoundToInt(shelfHorizontalPadding),
            Mathf.RoundToInt(shelfHorizontalPadding),
            0,
            0);
        rowVertical.childControlWidth = true;
        rowVertical.childControlHeight = true;
        rowVertical.childForceExpandWidth = true;
        rowVertical.childForceExpandHeight = false;

        var items = new GameObject(
            "Items",
            typeof(RectTransform),
            typeof(LayoutElement),
            typeof(HorizontalLayoutGroup));

        RectTransform itemsRect = items.GetComponent<RectTransform>();
        itemsRect.SetParent(rowRect, false);

        LayoutElement itemsLayout = items.GetComponent<LayoutElement>();
        itemsLayout.minHeight = itemsRowHeight;
        itemsLayout.preferredHeight = itemsRowHeight;
        itemsLayout.flexibleWidth = 1f;

        HorizontalLayoutGroup itemsLayoutGroup = items.GetComponent<HorizontalLayoutGroup>();
        itemsLayoutGroup.spacing = 0f;
        itemsLayoutGroup.padding = new RectOffset(0, 0, 6, 2);
        itemsLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
        itemsLayoutGroup.childControlWidth = true;
        itemsLayoutGroup.childControlHeight = true;
        itemsLayoutGroup.childForceExpandWidth = true;
        itemsLayoutGroup.childForceExpandHeight = false;

        int slots = Mathf.Max(1, itemsPerShelf);
        for (int i = 0; i < slots; i++)
        {
            var slot = new GameObject($"Slot_{i}", typeof(RectTransform), typeof(LayoutElement));
            RectTransform slotRect = slot.GetComponent<RectTransform>();
            slotRect.SetParent(itemsRect, false);

            LayoutElement slotLayout = slot.GetComponent<LayoutElement>();
            // The preferred width is itemSlotWidth, and with a flexible width of 1 each slot takes
            // an equal share of any extra row width. A minimum width of 0 lets slots shrink when
            // the row is narrower.
            slotLayout.flexibleWidth = 1f;
            slotLayout.minWidth = 0f;
            slotLayout.preferredWidth = itemSlotWidth;
            slotLayout.minHeight = itemSlotHeight;
            slotLayout.preferredHeight = itemSlotHeight;
        }

        // Created after "Items", so the vertical group places the shelf graphic below the slots.
        var shelf = new GameObject(
            "Shelf",
            typeof(RectTransform),
            typeof(Image),
            typeof(LayoutElement));

        RectTransform shelfRect = shelf.GetComponent<RectTransform>();
        shelfRect.SetParent(rowRect, false);

        LayoutElement shelfLayout = shelf.GetComponent<LayoutElement>();
        shelfLayout.minHeight = shelfGraphicHeight;
        shelfLayout.preferredHeight = shelfGraphicHeight;
        shelfLayout.flexibleWidth = 1f;

        Image shelfImage = shelf.GetComponent<Image>();
        shelfImage.sprite = shelfSprite;
        shelfImage.type = Image.Type.Simple;
        // The shelf image ignores pointer raycasts, so it does not take pointer events from the
        // items above it.
        shelfImage.raycastTarget = false;
        shelfImage.preserveAspect = false;
        shelfImage.color = Color.white;

        return row;
    }
}

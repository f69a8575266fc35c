/*
 * Keeps the player's counts of resources and inks, the sigil symbols and scrolls they own, and
 * mirrors them into one or more inventory windows. Methods that change data edit a list and then
 * raise a change event. Start hooks the scroll and resource events to rebuilds, and each rebuild
 * destroys every spawned shelf object and instantiates fresh ones for each window that has a bound
 * UI. Money, reputation and day values arrive through CurrencyManager and CustomerManager events
 * and are written into each window's texts or UI. Awake sets the static Instance and binds windows
 * to InventoryWindowUI components before Start writes anything into them.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Inventory : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake with no duplicate check, so if several inventories wake up, the last one
    /// wins.
    /// </summary>
    public static Inventory Instance;

    [Header("Inventory Windows")]
    [SerializeField] private List<InventoryWindow> inventoryWindows;

    [SerializeField]
    private List<InkEntry> inkEntries = new List<InkEntry>();

    [Header("Crafting Resources")]
    [SerializeField]
    private List<SigilSymbol> sigilSymbols;

    public IReadOnlyList<SigilSymbol> SigilSymbols => sigilSymbols;
    public IReadOnlyList<InkEntry> InkEntries => inkEntries;

    [Header("Inventory Resources")]
    [SerializeField]
    private List<ResourceEntry> resources = new List<ResourceEntry>();

    public IReadOnlyList<ResourceEntry> Resources => resources;

    [Header("Owned Scrolls")]
    [SerializeField] private List<Scroll> scrolls = new List<Scroll>();
    /// <summary>
    /// Returns the live list, so edits made through it raise no OnScrollsChanged and appear only
    /// after UpdateScrollsUI runs.
    /// </summary>
    public List<Scroll> Scrolls => scrolls;
    public event Action OnScrollsChanged;
    public event Action OnResourcesChanged;
    public event Action OnInkCountsChanged;

    [Header("Resource UI")]
    [SerializeField] private GameObject resourceEntryPrefab;

    [Header("Defaults")]
    [SerializeField] private GameObject defaultScrollPrefab;
    [SerializeField] private GameObject defaultWorldResourcePrefab;
    /// <summary>
    /// Every resource object spawned in any window goes into this list, so the next rebuild can
    /// destroy them all before spawning again. Scroll objects use the list below the same way.
    /// </summary>
    private readonly List<GameObject> instantiatedResourcePrefabs = new List<GameObject>();
    private readonly List<GameObject> instantiatedScrollPrefabs = new List<GameObject>();

    private void Awake()
    {
        Instance = this;
        // A null list is replaced here so that later Add calls have a list to write to.
        if (inkEntries == null)
        {
            inkEntries = new List<InkEntry>();
        }
        if (resources == null)
        {
            resources = new List<ResourceEntry>();
        }
        // Runs in Awake so window UIs are already bound when Start writes money, day and shelves
        // into them.
        ResolveWindowUi();
    }

    public event Action OnSymbolsChanged;

    /// <summary>
    /// Appends with no duplicate check, raises OnSymbolsChanged, then asks the guidebook, if one
    /// exists, to unlock the symbol's entry.
    /// </summary>
    public void AddSigilSymbol(SigilSymbol symbol)
    {
        if (symbol == null)
        {
            return;
        }

        if (sigilSymbols == null)
        {
            sigilSymbols = new List<SigilSymbol>();
        }

        sigilSymbols.Add(symbol);
        OnSymbolsChanged?.Invoke();
        Guidebook.Instance?.TryUnlockEntry(symbol.GuidebookEntry);
    }

    public int GetResourceCount(Resource resource)
    {
        // A null argument, a null list and a missing resource all read as 0. Otherwise the first
        // matching entry's count is returned.
        if (resource == null || resources == null)
        {
            return 0;
        }

        foreach (ResourceEntry entry in resources)
        {
            if (entry != null && entry.resource == resource)
            {
                return entry.count;
            }
        }

        return 0;
    }

    public int GetInkCount(Ink ink)
    {
        if (ink == null || inkEntries == null)
        {
            return 0;
        }

        foreach (InkEntry entry in inkEntries)
        {
            if (entry != null && entry.ink == ink)
            {
                return entry.count;
            }
        }

        return 0;
    }

    /// <summary>Sets the inventory count for this ink type (0 removes the entry).</summary>
    public void SetInkCount(Ink ink, int count)
    {
        if (ink == null || inkEntries == null)
        {
            return;
        }

        // Negative counts clamp to 0, so SetInkCount(ink, -3) deletes the entry just as 0 does.
        count = Mathf.Max(0, count);

        for (int i = 0; i < inkEntries.Count; i++)
        {
            InkEntry existing = inkEntries[i];
            if (existing == null || existing.ink != ink)
            {
                continue;
            }

            // Returning right after RemoveAt means the shifted indices are never walked.
            if (count == 0)
            {
                inkEntries.RemoveAt(i);
            }
            else
            {
                existing.count = count;
            }

            NotifyInkCountsChanged();
            return;
        }

        // When no entry exists, a count of 0 adds nothing and raises no event. Unlike AddInk, this
        // path never unlocks a guidebook entry.
        if (count > 0)
        {
            inkEntries.Add(new InkEntry { ink = ink, count = count });
            NotifyInkCountsChanged();
        }
    }

    public bool HasResource(Resource resource, int amount = 1)
    {
        // Any amount of 0 or less counts as held, even for a null resource.
        if (amount <= 0)
        {
            return true;
        }

        return GetResourceCount(resource) >= amount;
    }

    public void AddResource(Resource resource)
    {
        AddResource(resource, 1);
    }

    public void AddResource(Resource resource, int amount)
    {
        if (resource == null || amount <= 0 || resources == null)
        {
            return;
        }

        // Read before the list changes. If an entry already exists, the loop returns early, so the
        // unlock runs only when a new entry is appended. Example: AddResource(herb, 2) appends
        // {herb, 2} and unlocks its entry; a second call raises the count to 4 and unlocks
        // nothing.
        bool wasEmpty = GetResourceCount(resource) == 0;

        foreach (ResourceEntry entry in resources)
        {
            if (entry != null && entry.resource == resource)
            {
                entry.count += amount;
                NotifyResourceCountsChanged();
                return;
            }
        }

        resources.Add(new ResourceEntry { resource = resource, count = amount });
        NotifyResourceCountsChanged();

        if (wasEmpty)
        {
            Guidebook.Instance?.TryUnlockEntry(resource.GuidebookEntry);
        }
    }

    public bool RemoveResource(Resource resource)
    {
        return RemoveResource(resource, 1);
    }

    public bool RemoveResource(Resource resource, int amount)
    {
        if (resource == null || amount <= 0 || resources == null)
        {
            return false;
        }

        for (int i = 0; i < resources.Count; i++)
        {
            ResourceEntry entry = resources[i];
            if (entry == null || entry.resource != resource)
            {
                continue;
            }

            // All-or-nothing: if the first matching entry holds fewer than amount, nothing
            // changes. Example: with count 3, removing 2 leaves 1, removing 3 deletes the entry,
            // and removing 4 returns false.
            if (entry.count < amount)
            {
                return false;
            }

            entry.count -= amount;
            // An entry that reaches zero is dropped rather than kept at 0.
            if (entry.count <= 0)
            {
                resources.RemoveAt(i);
            }

            NotifyResourceCountsChanged();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Follows the same all-or-nothing rule as RemoveResource, applied to inks and raising
    /// OnInkCountsChanged.
    /// </summary>
    public bool TryConsumeInk(Ink ink, int amount)
    {
        if (ink == null || amount <= 0 || inkEntries == null)
        {
            return false;
        }

        for (int i = 0; i < inkEntries.Count; i++)
        {
            InkEntry entry = inkEntries[i];
            if (entry == null || entry.ink != ink)
            {
                continue;
            }

            if (entry.count < amount)
            {
                return false;
            }

            entry.count -= amount;
            if (entry.count <= 0)
            {
                inkEntries.RemoveAt(i);
            }

            NotifyInkCountsChanged();
            return true;
        }

        return false;
    }

    public bool TryConsumeResource(Resource resource, int amount)
    {
        return RemoveResource(resource, amount);
    }

    public void AddInk(Ink ink, int amount)
    {
        if (ink == null || amount <= 0 || inkEntries == null)
        {
            return;
        }

        // Mirrors AddResource: a new entry unlocks the ink's guidebook entry, while adding to an
        // existing entry only raises the count.
        bool wasEmpty = GetInkCount(ink) == 0;

        foreach (InkEntry entry in inkEntries)
        {
            if (entry != null && entry.ink == ink)
            {
                entry.count += amount;
                NotifyInkCountsChanged();
                return;
            }
        }

        inkEntries.Add(new InkEntry { ink = ink, count = amount });
        NotifyInkCountsChanged();

        if (wasEmpty)
        {
            Guidebook.Instance?.TryUnlockEntry(ink.GuidebookEntry);
        }
    }

    private void NotifyResourceCountsChanged()
    {
        OnResourcesChanged?.Invoke();
    }

    private void NotifyInkCountsChanged()
    {
        OnInkCountsChanged?.Invoke();
    }

    /// <summary>
    /// Events are hooked in Start rather than OnEnable, so the other managers exist by then; after a
    /// disable, OnEnable runs Start again to re-add the handlers removed in OnDisable.
    /// </summary>
    void Start()
    {
        // Set first, so OnEnable (which runs before the first Start) re-runs Start only on enables
        // that come after it.
        started = true;
        // Pushes the current values now, because the handlers hooked below run only when their
        // events fire.
        if (CurrencyManager.Instance != null)
        {
            UpdateMoneyDisplay(CurrencyManager.Instance.Money);
            UpdateReputationDisplay(CurrencyManager.Instance.GlobalReputation);
        }

        OnScrollsChanged += UpdateScrollsUI;
        OnResourcesChanged += UpdateResourcesUI;
        if (CurrencyManager.Instance != null)
        {
            CurrencyManager.Instance.OnMoneyChanged += UpdateMoneyDisplay;
            CurrencyManager.Instance.OnReputationChanged += UpdateReputationDisplay;
        }
        // OnDayChanged is reached through the type, so it is hooked even when no CustomerManager
        // instance exists; the day shown then falls back to 0.
        CustomerManager.OnDayChanged += UpdateDayDisplay;
        UpdateDayDisplay(CustomerManager.Instance != null ? CustomerManager.Instance.CurrentDay : 0);
        UpdateScrollsUI();
        UpdateResourcesUI();
    }

    private bool started;

    private void OnEnable()
    {
        // Re-running Start also redraws the displays and shelves, not only the event hooks.
        if (started)
            Start();
    }

    private void OnDisable()
    {
        // Unhooks the same handlers Start hooked, so a disable and enable cycle leaves each
        // handler hooked once.
        OnScrollsChanged -= UpdateScrollsUI;
        OnResourcesChanged -= UpdateResourcesUI;
        if (CurrencyManager.Instance != null)
        {
            CurrencyManager.Instance.OnMoneyChanged -= UpdateMoneyDisplay;
            CurrencyManager.Instance.OnReputationChanged -= UpdateReputationDisplay;
        }
        CustomerManager.OnDayChanged -= UpdateDayDisplay;
    }

    private void ResolveWindowUi()
    {
        if (inventoryWindows == null)
        {
            return;
        }

        foreach (InventoryWindow window in inventoryWindows)
        {
            window.ResolveUi();
        }

        // FindObjectsInactive.Include also finds UIs on inactive windows. With
        // FindObjectsSortMode.None, the order in which unbound UIs claim slots is not fixed.
        InventoryWindowUI[] sceneUis = FindObjectsByType<InventoryWindowUI>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None);

        foreach (InventoryWindowUI ui in sceneUis)
        {
            if (ui == null || IsWindowUiBound(ui))
            {
                continue;
            }

            // Each unbound scene UI takes the first window slot still lacking one, and UIs left
            // over once every slot is full stay unbound. Example: with slots [A, empty] and scene
            // UIs A and B, A is skipped as already bound and B fills the second slot.
            foreach (InventoryWindow window in inventoryWindows)
            {
                if (window.UI != null)
                {
                    continue;
                }

                window.BindUi(ui);
                ui.EnsureInitialized();
                break;
            }
        }
    }

    private bool IsWindowUiBound(InventoryWindowUI ui)
    {
        foreach (InventoryWindow window in inventoryWindows)
        {
            if (window.UI == ui)
            {
                return true;
            }
        }

        return false;
    }

    private void UpdateMoneyDisplay(int money)
    {
        foreach (InventoryWindow window in inventoryWindows)
        {
            TMP_Text target = window.GetMoneyText();
            if (target != null)
            {
                target.text = money.ToString();
            }
        }
    }

    private void UpdateReputationDisplay(int reputation)
    {
        foreach (InventoryWindow window in inventoryWindows)
        {
            TMP_Text target = window.GetReputationText();
            if (target != null)
            {
                target.text = reputation.ToString();
            }
        }
    }

    /// <summary>
    /// The day goes only through the UI's SetDay, so windows with no bound UI show no day.
    /// </summary>
    private void UpdateDayDisplay(int dayIndex)
    {
        foreach (InventoryWindow window in inventoryWindows)
        {
            if (window.UI != null)
            {
                window.UI.SetDay(dayIndex);
            }
        }
    }

    public void AddScroll(Scroll scroll)
    {
        // Accepts null and repeated scrolls; the rebuild skips null entries.
        scrolls.Add(scroll);
        OnScrollsChanged?.Invoke();
    }

    public void RemoveScroll(Scroll scroll)
    {
        // List.Remove drops only the first equal reference, and the event fires even when nothing
        // was removed.
        scrolls.Remove(scroll);
        OnScrollsChanged?.Invoke();
    }

    /// <summary>True if inventory has at least one scroll that satisfies any requirement in the array (OR semantics).</summary>
    public bool HasScrollMatching(ScrollRequirement[] requirements)
    {
        // No scrolls gives false before requirements are looked at. A null or empty requirement
        // array then matches anything, so any owned entry, even a null one, gives true.
        if (scrolls == null || scrolls.Count == 0)
            return false;
        if (requirements == null || requirements.Length == 0)
            return true;

        foreach (var scroll in scrolls)
        {
            if (scroll == null) continue;
            foreach (var req in requirements)
            {
                if (req != null && req.IsSatisfiedBy(scroll))
                    return true;
            }
        }
        return false;
    }

    /// <summary>Removes one matching scroll from inventory and updates UI. Returns false if none matched.</summary>
    public bool TryConsumeFirstScrollMatching(ScrollRequirement[] requirements, out Scroll consumed)
    {
        consumed = null;
        if (scrolls == null || scrolls.Count == 0)
            return false;
        // Unlike HasScrollMatching, a null or empty requirement array here consumes nothing and
        // returns false.
        if (requirements == null || requirements.Length == 0)
            return false;

        // Scroll order beats requirement order: the earliest scroll that matches any requirement
        // is taken. Example: with scrolls [s0, s1], where s1 matches req0 and s0 matches req1, s0
        // is consumed.
        for (int i = 0; i < scrolls.Count; i++)
        {
            Scroll scroll = scrolls[i];
            if (scroll == null) continue;
            foreach (var req in requirements)
            {
                if (req == null) continue;
                if (req.IsSatisfiedBy(scroll))
                {
                    consumed = scroll;
                    RemoveScroll(scroll);
                    // RemoveScroll already raised OnScrollsChanged. This direct rebuild also
                    // refreshes shelves when UpdateScrollsUI is not hooked, before Start or while
                    // disabled.
                    UpdateScrollsUI();
                    return true;
                }
            }
        }
        return false;
    }

    public void UpdateScrollsUI()
    {
        CreateScrollPrefabs();
    }

    public void UpdateResourcesUI()
    {
        CreateResourcePrefabs();
    }

    /// <summary>
    /// Reuses the slot already bound to ui, or else binds ui to the first free slot, and
    /// EnsureInitialized runs in both cases. When no slot is free, only a warning is logged and ui
    /// stays unbound.
    /// </summary>
    public void BindEncounterInventoryWindow(InventoryWindowUI ui)
    {
        if (ui == null || inventoryWindows == null)
        {
            return;
        }

        foreach (InventoryWindow window in inventoryWindows)
        {
            if (window.UI == ui)
            {
                ui.EnsureInitialized();
                return;
            }
        }

        foreach (InventoryWindow window in inventoryWindows)
        {
            if (window.UI != null)
            {
                continue;
            }

            window.BindUi(ui);
            ui.EnsureInitialized();
            return;
        }

        Debug.LogWarning("Inventory: no free window slot for adventure encounter inventory.", this);
    }

    private void CreateResourcePrefabs()
    {
        DestroyResourcePrefabs();

        if (resources == null)
        {
            return;
        }

        // Shelves are sized to the entries that will actually be drawn: non-null, with a resource
        // and a count above 0.
        int occupiedCount = 0;
        foreach (ResourceEntry entry in resources)
        {
            if (entry != null && entry.resource != null && entry.count > 0)
            {
                occupiedCount++;
            }
        }

        foreach (InventoryWindow window in inventoryWindows)
        {
            if (window.UI == null)
            {
                continue;
            }

            // A window's own entry prefab overrides the inventory-wide one. With neither, that
            // window gets no resource shelves.
            GameObject usePrefab = window.ResourceEntryPrefab != null
                ? window.ResourceEntryPrefab
                : resourceEntryPrefab;
            if (usePrefab == null)
            {
                continue;
            }

            // Used only as an argument to the tooltip setup below.
            GameObject scrollPrefab = window.ResolveScrollPrefab(defaultScrollPrefab);

            window.UI.RebuildResourceShelves(occupiedCount);

            int shelfIndex = 0;
            foreach (ResourceEntry entry in resources)
            {
                if (entry == null || entry.resource == null || entry.count <= 0)
                {
                    continue;
                }

                // shelfIndex advances even when a slot is missing, so each entry keeps the shelf
                // that matches its position among the drawn entries.
                RectTransform row = window.UI.GetResourceSlot(shelfIndex++);
                if (row == null)
                {
                    continue;
                }

                GameObject instance = Instantiate(usePrefab, row);
                window.UI.ConfigureSpawnedResource(instance);
                instantiatedResourcePrefabs.Add(instance);

                InventoryResourceEntryUI entryUi = instance.GetComponent<InventoryResourceEntryUI>();
                entryUi?.SetData(entry.resource, entry.count);

                DiscardedObject discarded = instance.GetComponent<DiscardedObject>();
                if (discarded == null)
                {
                    // Added when the prefab lacks one, so every resource entry can be configured
                    // by the calls below.
                    discarded = instance.AddComponent<DiscardedObject>();
                }

                discarded.SetWorldResourcePrefab(defaultWorldResourcePrefab);
                discarded.SetResource(entry.resource);
                discarded.SetDragScrollToWorldOnClick(true);
                discarded.SetHighlightEnabled(true);

                string title = entry.resource.GetHoverTitle();
                string desc = entry.resource.GetHoverDescription();
                HoverTooltipSetup.TryApply(instance, title, desc, scrollPrefab, true, true);
            }
        }
    }

    private void DestroyResourcePrefabs()
    {
        foreach (GameObject instance in instantiatedResourcePrefabs)
        {
            if (instance != null)
            {
                Destroy(instance);
            }
        }

        instantiatedResourcePrefabs.Clear();
    }

    private void CreateScrollPrefabs()
    {
        DestroyScrollPrefabs();

        // Null scrolls are counted too, so a slot index equals the list index and a null scroll
        // leaves its shelf empty.
        int shelfCount = scrolls != null ? scrolls.Count : 0;

        foreach (InventoryWindow window in inventoryWindows)
        {
            if (window.UI == null)
            {
                continue;
            }

            GameObject usePrefab = window.ResolveScrollPrefab(defaultScrollPrefab);
            if (usePrefab == null)
            {
                continue;
            }

            // A prefab that contains an AdventureEncounterInventoryUI is skipped for this window,
            // with a warning.
            if (usePrefab.GetComponentInChildren<AdventureEncounterInventoryUI>(true) != null)
            {
                Debug.LogWarning(
                    "Inventory: scroll prefab points to encounter inventory container. Skipping.",
                    usePrefab);
                continue;
            }

            // The UI is initialised and its scroll panel shown before the shelves are rebuilt and
            // filled.
            window.UI.EnsureInitialized();
            window.UI.ShowScrollsPanel();
            window.UI.RebuildScrollShelves(shelfCount);

            for (int index = 0; index < shelfCount; index++)
            {
                Scroll scroll = scrolls[index];
                if (scroll == null)
                {
                    continue;
                }

                RectTransform slot = window.UI.GetScrollSlot(index);
                if (slot == null)
                {
                    continue;
                }

                GameObject instance = Instantiate(usePrefab, slot);
                window.UI.ConfigureSpawnedScroll(instance);
                instantiatedScrollPrefabs.Add(instance);

                DiscardedObject discarded = instance.GetComponent<DiscardedObject>();
                // Unlike the resource path, no DiscardedObject is added here; a prefab without one
                // still shows but gets no scroll assigned.
                if (discarded != null)
                {
                    discarded.SetScroll(scroll);
                }
            }
        }
    }

    private void DestroyScrollPrefabs()
    {
        foreach (GameObject instance in instantiatedScrollPrefabs)
        {
            if (instance != null)
            {
                Destroy(instance);
            }
        }

        instantiatedScrollPrefabs.Clear();
    }
}

/// <summary>
/// Holds one window's Inspector settings: the bound InventoryWindowUI plus fallback texts, roots
/// and prefabs that are used when the UI does not supply them.
/// </summary>
[Serializable]
public class InventoryWindow
{
    [SerializeField] private InventoryWindowUI windowUI;

    [Tooltip("Корень окна (InventoryWindowLeft / Right). Если Window UI пуст — ищется здесь.")]
    [SerializeField] private GameObject windowRoot;
    [SerializeField] private TMP_Text moneyText;
    [SerializeField] private TMP_Text reputationText;
    [SerializeField] private GameObject scrollRoot;
    [SerializeField] private GameObject scrollPrefab;
    [SerializeField] private GameObject resourceEntryPrefab;

    public InventoryWindowUI UI => windowUI;
    public GameObject ScrollPrefab => scrollPrefab;
    public GameObject ResourceEntryPrefab => resourceEntryPrefab;

    /// <summary>
    /// Lookup order is this window's prefab, then the UI's prefab, then the caller's fallback. The
    /// result is null when all three are null.
    /// </summary>
    public GameObject ResolveScrollPrefab(GameObject fallback)
    {
        if (scrollPrefab != null)
        {
            return scrollPrefab;
        }

        if (windowUI != null && windowUI.ScrollPrefab != null)
        {
            return windowUI.ScrollPrefab;
        }

        return fallback;
    }

    /// <summary>
    /// Overwrites any earlier binding without checks, so callers look for a free slot first.
    /// </summary>
    public void BindUi(InventoryWindowUI ui)
    {
        windowUI = ui;
    }

    /// <summary>
    /// Keeps an existing binding. Otherwise it tries windowRoot's own component, then the nearest
    /// InventoryWindowUI on or above scrollRoot (inactive ones included), then scrollRoot's own
    /// component, and leaves windowUI null if all of these fail.
    /// </summary>
    public void ResolveUi()
    {
        if (windowUI != null)
        {
            return;
        }

        if (windowRoot != null)
        {
            windowUI = windowRoot.GetComponent<InventoryWindowUI>();
            if (windowUI != null)
            {
                return;
            }
        }

        if (scrollRoot != null)
        {
            windowUI = scrollRoot.GetComponentInParent<InventoryWindowUI>(true);
            if (windowUI == null)
            {
                windowUI = scrollRoot.GetComponent<InventoryWindowUI>();
            }
        }
    }

    /// <summary>
    /// The bound UI's text wins, and the serialized field is used only when there is no UI or the
    /// UI has no text. GetReputationText follows the same rule.
    /// </summary>
    public TMP_Text GetMoneyText()
    {
        if (windowUI != null && windowUI.MoneyText != null)
        {
            return windowUI.MoneyText;
        }

        return moneyText;
    }

    public TMP_Text GetReputationText()
    {
        if (windowUI != null && windowUI.ReputationText != null)
        {
            return windowUI.ReputationText;
        }

        return reputationText;
    }
}

/*
 * Runtime guidebook. It builds Entry objects from the assigned definitions merged with unlock
 * flags saved in entries.json, unlocks entries by id when the inventory or crafting reports them,
 * and shows the unlocked entries of the current category two per spread. Awake binds page slots
 * and tab buttons; Start loads data and hides the window; later refreshes re-sync unlocks from the
 * inventory before redrawing. Each new unlock rewrites the save file and notifies the acquisition
 * canvas, and SaveData also runs on application quit. Paging moves entryIndex in steps of two,
 * clamped to the last spread start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;




/// Manages the guidebook UI and entries. Each full page displays two entries.
public class Guidebook : MonoBehaviour
{
    /// <summary>
    /// LoadData turns this list into activeEntries in the same order; null items are skipped.
    /// </summary>
    [SerializeField]
    private List<EntryDefinition> entries = new List<EntryDefinition>();

    [SerializeField]
    private GameObject GuidebookWindow;

    /// <summary>Индекс первой записи на текущем развороте (шагает по 2).</summary>
    [Tooltip("Индекс первой записи на текущем развороте (шагает по 2).")]
    public int entryIndex = 0;

    /// <summary>Число записей на полном развороте (левая и правая страницы).</summary>
    public const int EntriesPerSpread = 2;

    /// <summary>
    /// If no child references are set in the inspector, Awake fills them from leftPageRoot by child
    /// name.
    /// </summary>
    [SerializeField]
    private GuidebookPageSlot leftPage = new GuidebookPageSlot();

    /// <summary>
    /// With no inspector bindings, this falls back to the legacy fields, then to children of
    /// rightPageRoot.
    /// </summary>
    [SerializeField]
    private GuidebookPageSlot rightPage = new GuidebookPageSlot();

    [Header("Страницы разворота")]
    [SerializeField]
    private Transform leftPageRoot;

    [SerializeField]
    private Transform rightPageRoot;

    [Header("Вкладки")]
    [SerializeField]
    private GuidebookEntryCategory defaultCategory;

    [SerializeField]
    private UnityEngine.UI.Button symbolsTabButton;

    [SerializeField]
    private UnityEngine.UI.Button inkTabButton;

    [SerializeField]
    private UnityEngine.UI.Button resourcesTabButton;

    [Header("Навигация")]
    [SerializeField]
    private GameObject nextButton;

    [SerializeField]
    private GameObject prevButton;

    [Header("Legacy UI (правая страница)")]
    [SerializeField, FormerlySerializedAs("Header")]
    private TextMeshProUGUI legacyHeader;

    [SerializeField, FormerlySerializedAs("SubHeader")]
    private TextMeshProUGUI legacySubHeader;

    [FormerlySerializedAs("Image")]
    [SerializeField]
    private UnityEngine.UI.Image legacyImage;

    [FormerlySerializedAs("Text")]
    [SerializeField]
    private TextMeshProUGUI legacyText;



    private const string saveFileName = "entries.json";
    /// <summary>
    /// Holds every loaded entry, whether or not it is unlocked.
    /// </summary>
    private List<Entry> activeEntries;
    /// <summary>
    /// Rebuilt from activeEntries on each UpdateUI as the unlocked entries of currentCategory,
    /// sorted by Id.
    /// </summary>
    private List<Entry> filteredEntries;
    private GuidebookEntryCategory currentCategory;
    /// <summary>
    /// Set at the end of LoadData, or early when no definitions are assigned;
    /// RefreshGuidebookDisplay does nothing before that.
    /// </summary>
    private bool dataLoaded;

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static Guidebook Instance;

    [SerializeField]
    [Tooltip("Кнопка выхода из режима стола. Если пусто — ищется по onClick → CloseGuidebook.")]
    private UnityEngine.UI.Button leaveWorkbenchButton;

    private void Awake()
    {
        Instance = this;
        CacheLeaveWorkbenchButton();
        SetupPageBindings();
        WireCategoryButtons();
    }

    private void Start()
    {
        LoadData();
        GuidebookWindow.SetActive(false);
    }

    /// <summary>
    /// Subscribes only if the camera controller instance exists at this moment. On the first enable
    /// dataLoaded is still false, because Start has not run yet, so no redraw happens here.
    /// </summary>
    private void OnEnable()
    {
        if (CameraSceneController.Instance != null)
            CameraSceneController.Instance.OnViewChanged += HandleViewChanged;

        if (dataLoaded)
            RefreshGuidebookDisplay();
    }

    private void OnDisable()
    {
        if (CameraSceneController.Instance != null)
            CameraSceneController.Instance.OnViewChanged -= HandleViewChanged;
    }

    private void HandleViewChanged(CameraSceneId sceneId)
    {
        // Redraws only for the guidebook view and only while the window is open.
        if (sceneId != CameraSceneId.Guidebook)
            return;
        if (GuidebookWindow == null || !GuidebookWindow.activeSelf)
            return;

        RefreshGuidebookDisplay();
    }

    private void RefreshGuidebookDisplay()
    {
        if (!dataLoaded || activeEntries == null)
            return;

        // Syncing first can unlock entries and change the filtered count before the index is
        // clamped against it.
        SyncUnlocksFromInventory();
        entryIndex = GetClampedSpreadStartIndex(entryIndex);
        UpdateUI();
    }

    private void OnApplicationQuit()
    {
        SaveData();
    }
    public void OpenGuidebook()
    {
        // Resets to the default category and first spread. If the window is already open it
        // redraws at once; otherwise it only activates the window.
        currentCategory = defaultCategory;
        entryIndex = 0;

        if (GuidebookWindow.activeSelf)
        {
            RefreshGuidebookDisplay();
            return;
        }

        GuidebookWindow.SetActive(true);
    }

    public void HideGuidebookWindowUI()
    {
        if (GuidebookWindow != null)
            GuidebookWindow.SetActive(false);
    }

    /// <summary>
    /// Выход из режима стола: камера, сцена и список гайдбука.
    /// </summary>
    public void CloseGuidebook()
    {
        if (LevelController.Instance == null)
            return;

        LevelController.Instance.TryLeaveWorkbench();
    }

    /// <summary>Включает или выключает кнопку «выход» на столе.</summary>
    public void SetLeaveWorkbenchEnabled(bool enabled)
    {
        // Repeats the lookup in case no button was cached yet; once one is cached, this does
        // nothing.
        CacheLeaveWorkbenchButton();
        if (leaveWorkbenchButton != null)
            leaveWorkbenchButton.interactable = enabled;
    }

    public void SelectSymbolsCategory()
    {
        SetCategory(GuidebookEntryCategory.Symbols);
    }

    public void SelectInkCategory()
    {
        SetCategory(GuidebookEntryCategory.Ink);
    }

    public void SelectResourcesCategory()
    {
        SetCategory(GuidebookEntryCategory.Resources);
    }

    public void SetCategory(GuidebookEntryCategory category)
    {
        currentCategory = category;
        entryIndex = 0;
        RefreshFilteredEntries();
        UpdateUI();
    }

    /// <summary>
    /// Обновляет разворот: левая и правая страницы (по две записи), вкладки и навигация.
    /// </summary>
    public void UpdateUI()
    {
        // Rebuilt on every call, so unlocks and category changes since the last draw are included.
        RefreshFilteredEntries();

        if (filteredEntries == null || filteredEntries.Count == 0)
        {
            // An empty category passes null to both pages, which hides their roots and clears
            // their visuals, and disables both arrows.
            leftPage.Show(null);
            rightPage.Show(null);
            SetNavigationButtonsVisible(false, false);
            return;
        }

        entryIndex = GetClampedSpreadStartIndex(entryIndex);
        leftPage.Show(GetEntryAtSpreadOffset(0));
        // EntriesPerSpread / 2 is 1, so the right page shows the entry after the left one. With an
        // odd count, the last spread's right page gets null and is hidden.
        rightPage.Show(GetEntryAtSpreadOffset(EntriesPerSpread / 2));
        UpdateNavigationButtons();
    }

    /// <summary>
    /// Включает кнопки «назад» и «вперёд» в зависимости от положения текущего разворота.
    /// </summary>
    private void UpdateNavigationButtons()
    {
        if (filteredEntries.Count == 0)
        {
            SetNavigationButtonsVisible(false, false);
            return;
        }

        // Example: 5 entries give a max start of 4; at index 2 both arrows are enabled, and at 4
        // only "previous" is.
        bool canGoPrev = entryIndex > 0;
        bool canGoNext = entryIndex < GetMaxSpreadStartIndex();
        SetNavigationButtonsVisible(canGoPrev, canGoNext);
    }

    private void SetNavigationButtonsVisible(bool prevEnabled, bool nextEnabled)
    {
        SetNavigationButtonEnabled(prevButton, prevEnabled);
        SetNavigationButtonEnabled(nextButton, nextEnabled);
    }

    private static void SetNavigationButtonEnabled(GameObject buttonObject, bool enabled)
    {
        if (buttonObject == null)
            return;

        // Arrows stay visible and are only made non-interactable.
        if (!buttonObject.activeSelf)
            buttonObject.SetActive(true);

        if (buttonObject.TryGetComponent<UnityEngine.UI.Button>(out var buttonComponent))
            buttonComponent.interactable = enabled;
    }


    public void NextPage()
    {
        // Example with 5 entries: from 2, next gives min(4, 4) = 4; from 4 it stays at 4.
        entryIndex = Mathf.Min(entryIndex + EntriesPerSpread, GetMaxSpreadStartIndex());
        UpdateUI();
    }



    public void PreviousPage()
    {
        entryIndex = Mathf.Max(entryIndex - EntriesPerSpread, 0);
        UpdateUI();
    }

    public void LoadData()
    {
        activeEntries = new List<Entry>();

        // The save lives in persistentDataPath.
        string path = Path.Combine(Application.persistentDataPath, saveFileName);
        EntrySaveData save = null;

        if (File.Exists(path))
        {
            try
            {
                // A missing or malformed file leaves save null, so each entry falls back to its
                // asset's StartUnlocked and a fresh file is written below.
                save = JsonUtility.FromJson<EntrySaveData>(File.ReadAllText(path));
            }
            catch (Exception)
            {
                save = null;
            }
        }

        // Если ScriptableObject'ы не назначены в инспекторе — гайдбук пуст до назначения
        if (entries == null || entries.Count == 0)
        {
            // activeEntries stays empty, so every filter finds nothing; no save file is written on
            // this path.
            dataLoaded = true;
            return;
        }

        foreach (var def in entries)
        {
            if (def == null)
                continue;

            EntryState state = null;
            if (save != null && save.entries != null)
            {
                // States are matched by id; saved ids with no matching definition are dropped on
                // the next save, because SaveData writes only activeEntries.
                state = save.entries.Find(s => s.id == def.Id);
            }

            if (state == null)
            {
                state = new EntryState(def.Id)
                {
                    isUnlocked = def.StartUnlocked
                };
            }

            var entry = CreateEntryInstance(def, state);
            if (entry != null)
                activeEntries.Add(entry);
        }

        // Сохраняем файл с актуальными id и флагами
        if (save == null)
            SaveData();

        // Sets the category without resetting entryIndex; later redraws clamp it.
        currentCategory = defaultCategory;
        RefreshFilteredEntries();
        // Runs after all entries exist, so inventory items can unlock them. Each new unlock saves
        // and sends a notification.
        SyncUnlocksFromInventory();
        dataLoaded = true;
    }

    public void SaveData()
    {
        EntrySaveData save = new EntrySaveData();
        foreach (var entry in activeEntries)
        {
            save.entries.Add(entry.GetState());
        }

        // Pretty-printed JSON replaces the whole file on every call.
        string json = JsonUtility.ToJson(save, true);
        string path = Path.Combine(Application.persistentDataPath, saveFileName);
        File.WriteAllText(path, json);
        Debug.Log($"Data saved to {path}");
    }

    private static Entry CreateEntryInstance(EntryDefinition def, EntryState state)
    {
        return new Entry(def, state);
    }



    public List<Entry> GetUnlockedEntries()
    {
        return activeEntries
            .Where(entry => entry.IsUnlocked)
            .ToList();
    }

    /// <summary>
    /// Помечает страницу гайдбука открытой, если она уже есть в списке записей.
    /// </summary>
    public void TryUnlockEntry(EntryDefinition definition)
    {
        if (definition == null)
            return;

        UnlockEntry(definition.Id);
    }

    /// <summary>
    /// Сверка всех записей с инвентарём: символ в ресурсах, краска не 0, ресурс не 0.
    /// </summary>
    public void SyncUnlocksFromInventory()
    {
        // Without an inventory no unlocks happen; a null collection is treated as empty.
        if (Inventory.Instance == null)
            return;

        // Symbols count as owned just by being listed, while ink and resources need a count above
        // zero.
        var symbols = Inventory.Instance.SigilSymbols;
        if (symbols == null)
            symbols = Array.Empty<SigilSymbol>();

        foreach (var sigil in symbols)
        {
            var def = sigil?.GuidebookEntry;
            if (def == null)
                continue;
            TryUnlockEntry(def);
        }

        var inkEntries = Inventory.Instance.InkEntries;
        if (inkEntries == null)
            inkEntries = Array.Empty<InkEntry>();

        foreach (var ie in inkEntries)
        {
            if (ie?.ink == null)
                continue;
            if (ie.count <= 0)
                continue;
            var def = ie.ink.GuidebookEntry;
            if (def == null)
                continue;
            TryUnlockEntry(def);
        }

        var resources = Inventory.Instance.Resources;
        if (resources == null)
            resources = Array.Empty<ResourceEntry>();

        foreach (var re in resources)
        {
            if (re?.resource == null)
                continue;
            if (re.count <= 0)
                continue;
            var def = re.resource.GuidebookEntry;
            if (def == null)
                continue;
            TryUnlockEntry(def);
        }
    }

    public void UnlockEntry(int id)
    {
        // Only the first entry with this id is considered.
        Entry entryToUpdate = activeEntries.Find(entry => entry.Id == id);

        if (entryToUpdate != null)
        {
            // Returning early for already-unlocked entries means repeated syncs cause no saves or
            // notifications.
            if (entryToUpdate.IsUnlocked)
                return;

            entryToUpdate.IsUnlocked = true;
            SaveData();
            AcquisitionNotificationCanvas.NotifyGuidebookEntry(entryToUpdate);

            // Redraws only while the window is open; otherwise the next refresh picks up the
            // change.
            if (GuidebookWindow != null && GuidebookWindow.activeSelf)
            {
                RefreshFilteredEntries();
                entryIndex = GetClampedSpreadStartIndex(entryIndex);
                UpdateUI();
            }
        }
        else
        {
            Debug.LogWarning($"Entry with ID {id} not found.");
        }
    }

    private void RefreshFilteredEntries()
    {
        // Pages follow ascending Id, whatever the order of the asset list.
        filteredEntries = activeEntries
            .Where(entry => entry.IsUnlocked && entry.Category == currentCategory)
            .OrderBy(entry => entry.Id)
            .ToList();
    }

    private Entry GetEntryAtSpreadOffset(int offset)
    {
        int index = entryIndex + offset;
        // Offsets past the end give null, which the page slot shows as an empty, hidden page.
        if (filteredEntries == null || index < 0 || index >= filteredEntries.Count)
            return null;

        return filteredEntries[index];
    }

    private int GetMaxSpreadStartIndex()
    {
        int count = filteredEntries != null ? filteredEntries.Count : 0;

        // Если все записи умещаются на одном развороте, листать некуда — индекс всегда 0.
        if (count <= EntriesPerSpread)
            return 0;

        // Чётное количество: последний разворот — две последние записи.
        // Нечётное количество: последняя запись одна на левой странице.
        int remainder = count % EntriesPerSpread;
        // Examples: count 5 gives remainder 1 and start 4; count 6 gives remainder 0 and start 4;
        // count 3 gives remainder 1 and start 2.
        int lastSpreadStart = count - (remainder == 0 ? EntriesPerSpread : remainder);

        return Mathf.Max(0, lastSpreadStart);
    }

    private int GetClampedSpreadStartIndex(int spreadStart)
    {
        // With 2 or fewer entries the max is 0, so any index clamps to 0.
        int maxStart = GetMaxSpreadStartIndex();
        return Mathf.Clamp(spreadStart, 0, maxStart);
    }

    /// <summary>
    /// The right page uses Bind when it has no inspector bindings, which also sets its root. The
    /// root auto-bind runs only if every legacy field was null as well. The left page can only
    /// auto-bind.
    /// </summary>
    private void SetupPageBindings()
    {
        // Если страницы ещё не назначены через инспектор — используем legacy-биндинги из Inspector.
        if (!rightPage.HasAnyBinding)
            rightPage.Bind(legacyHeader, legacySubHeader, legacyImage, legacyText,
                rightPageRoot != null ? rightPageRoot.gameObject : null);

        // При наличии объекта корня страницы — попробуем автоматически связать его дочерние элементы,
        // если для них не заполнены явные ссылки.
        if (rightPageRoot != null && !rightPage.HasAnyBinding)
            rightPage.TryAutoBindFromRoot(rightPageRoot);

        if (leftPageRoot != null && !leftPage.HasAnyBinding)
            leftPage.TryAutoBindFromRoot(leftPageRoot);
    }

    private void WireCategoryButtons()
    {
        if (symbolsTabButton != null)
        {
            // Removing before adding keeps a single listener per button even if wiring runs more
            // than once.
            symbolsTabButton.onClick.RemoveListener(SelectSymbolsCategory);
            symbolsTabButton.onClick.AddListener(SelectSymbolsCategory);
        }

        if (inkTabButton != null)
        {
            inkTabButton.onClick.RemoveListener(SelectInkCategory);
            inkTabButton.onClick.AddListener(SelectInkCategory);
        }

        if (resourcesTabButton != null)
        {
            resourcesTabButton.onClick.RemoveListener(SelectResourcesCategory);
            resourcesTabButton.onClick.AddListener(SelectResourcesCategory);
        }
    }

    /// <summary>Находит кнопку с обработчиком CloseGuidebook внутри Guidebook, если не назначена в инспекторе.</summary>
    private void CacheLeaveWorkbenchButton()
    {
        if (leaveWorkbenchButton != null)
            return;

        // Passing true includes inactive children, so a button inside the hidden window is found.
        var buttons = GetComponentsInChildren<UnityEngine.UI.Button>(true);
        foreach (var button in buttons)
        {
            // Only inspector-assigned listeners are checked; listeners added at runtime with
            // AddListener are not persistent and are not seen here.
            int listenerCount = button.onClick.GetPersistentEventCount();
            for (int i = 0; i < listenerCount; i++)
            {
                if (button.onClick.GetPersistentTarget(i) == this &&
                    button.onClick.GetPersistentMethodName(i) == nameof(CloseGuidebook))
                {
                    leaveWorkbenchButton = button;
                    return;
                }
            }
        }
    }
}

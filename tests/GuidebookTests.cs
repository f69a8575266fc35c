/*
 * Load builds a workbench scene around a Guidebook with six entries. The scene also has an
 * inventory owning one symbol and one resource, an ink asset it does not own, page and tab
 * buttons, and a notice canvas, all reading and writing under a data path the caller chooses. The
 * first test clicks through tabs and two-page spreads. The second adds ink, checks the notice and
 * entries.json, then loads again on the same path. The last writes entries.json before loading.
 * NewDataPath gives each call a fresh temp folder, so saves carry over only where a test reuses
 * its path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tab = GuidebookEntryCategory;

/// <summary>The guidebook at the workbench and its unlocks; then the save file's load rule.</summary>
public class GuidebookTests
{
    /// <summary>
    /// Screen points that EngineHost.ClickUI clicks; the local Ui places each button at its point.
    /// </summary>
    static readonly Vector2 OpenButton = new Vector2(160f, 940f), SymbolsTab = new Vector2(660f, 990f),
        InkTab = new Vector2(960f, 990f), ResourcesTab = new Vector2(1260f, 990f),
        PrevButton = new Vector2(160f, 90f), CloseButton = new Vector2(960f, 90f), NextButton = new Vector2(1760f, 90f);

    sealed class Book
    {
        public Guidebook Guidebook; public LevelController Level; public CameraSceneController Rooms;
        public Inventory Inventory; public Ink Ink; public GameObject World; public Transform Notices;
        public TMP_Text Left, Right; public Button Prev, Next;
    }

    /// <summary>
    /// Turns a screen point into the offset from the canvas centre that SceneKit.Ui expects.
    /// </summary>
    static RectTransform Ui(string name, Transform parent, Vector2 screenPoint, Vector2 size, params Type[] components) =>
        SceneKit.Ui(name, parent, screenPoint - new Vector2(960f, 540f), size, components);

    static Button NewButton(string name, Transform parent, Vector2 screenPoint) =>
        Ui(name, parent, screenPoint, new Vector2(200f, 80f), typeof(Image), typeof(Button)).GetComponent<Button>();

    /// <summary>
    /// Each page is a root with one header text. Spread reads the root's active flag to tell when a
    /// page is empty.
    /// </summary>
    static TMP_Text Page(string name, Transform window, float x) =>
        SceneKit.Ui("Header", Ui(name, window, new Vector2(x, 540f), new Vector2(600f, 600f)), Vector2.zero,
            new Vector2(500f, 80f), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();

    static EntryDefinition Def(int id, string header, Tab category, bool startUnlocked = false) =>
        ScriptableObject.CreateInstance<EntryDefinition>().SetField("id", id).SetField("header", header)
            .SetField("category", category).SetField("startUnlocked", startUnlocked);

    // Symbols 1 (owned), 2 and 3 (open at start), 6 (locked); ink 4 (not owned); resource 5 (owned).
    static Book Load(string dataPath)
    {
        // Points the persistent data path, where entries.json is read and written, at the test's
        // folder.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
        var b = new Book { World = new GameObject("Shop") };
        b.Level = new GameObject("Level").AddComponent<LevelController>()
            .SetField("sleepPanel", new GameObject("Sleep")).SetField("mainLocation", b.World);
        b.Level.PhysicalObjects = new List<GameObject>();
        b.Rooms = SceneKit.Rooms(0f, CameraSceneId.CraftRoom, CameraSceneId.Craft, CameraSceneId.Guidebook);

        EntryDefinition fire = Def(1, "Огонь", Tab.Symbols),
            ink = Def(4, "Синие чернила", Tab.Ink), herb = Def(5, "Трава", Tab.Resources);
        b.Ink = ScriptableObject.CreateInstance<Ink>().SetField("guidebookEntry", ink);
        b.Inventory = new GameObject("Inventory").AddComponent<Inventory>()
            .SetField("inventoryWindows", new List<InventoryWindow>())
            .SetField("sigilSymbols", new List<SigilSymbol> { ScriptableObject.CreateInstance<SigilSymbol>().SetField("guidebookEntry", fire) })
            .SetField("resources", new List<ResourceEntry>
                { new ResourceEntry { resource = ScriptableObject.CreateInstance<Resource>().SetField("guidebookEntry", herb), count = 2 } });

        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>().transform;
        NewButton("Open", canvas, OpenButton).onClick.AddListener(b.Level.StartGuidebook);
        RectTransform window = Ui("GuidebookWindow", canvas, new Vector2(960f, 540f), new Vector2(1920f, 1080f));
        b.Left = Page("LeftPage", window, 500f);
        b.Right = Page("RightPage", window, 1420f);
        // The entries are listed out of id order, yet the symbols tab is expected to show entry 1,
        // then 2, then 3, in id order.
        b.Guidebook = window.gameObject.AddComponent<Guidebook>()
            .SetField("entries", new List<EntryDefinition> { herb, Def(3, "Ветер", Tab.Symbols, true), ink, fire,
                Def(2, "Вода", Tab.Symbols, true), Def(6, "Тьма", Tab.Symbols) })
            .SetField("GuidebookWindow", window.gameObject)
            .SetField("leftPageRoot", b.Left.transform.parent).SetField("rightPageRoot", b.Right.transform.parent)
            .SetField("symbolsTabButton", NewButton("SymbolsTab", window, SymbolsTab))
            .SetField("inkTabButton", NewButton("InkTab", window, InkTab))
            .SetField("resourcesTabButton", NewButton("ResourcesTab", window, ResourcesTab));
        (b.Prev = NewButton("Prev", window, PrevButton)).onClick.AddListener(b.Guidebook.PreviousPage);
        (b.Next = NewButton("Next", window, NextButton)).onClick.AddListener(b.Guidebook.NextPage);
        NewButton("Close", window, CloseButton).onClick.AddListener(b.Guidebook.CloseGuidebook);
        // The test expects these buttons to lose interactable on the first and last spread.
        b.Guidebook.SetField("prevButton", b.Prev.gameObject).SetField("nextButton", b.Next.gameObject);

        // The notice card prefab has Title and Amount texts, and Notices reads the titles.
        GameObject card = EngineHost.NewPrefab("Notice", typeof(RectTransform), typeof(CanvasGroup));
        foreach (string part in new[] { "Title", "Amount" })
            SceneKit.Ui(part, card.transform, Vector2.zero, new Vector2(300f, 40f), typeof(TextMeshProUGUI));
        b.Notices = SceneKit.Ui("Notices", canvas, Vector2.zero, new Vector2(400f, 0f));
        b.Notices.gameObject.AddComponent<AcquisitionNotificationCanvas>()
            .SetField("panelPrefab", card.AddComponent<AcquisitionNotificationPanel>());

        EngineHost.LoadScene();
        EngineHost.Frame();
        return b;
    }

    static string NewDataPath() => Path.Combine(Path.GetTempPath(), "GuidebookTests", Guid.NewGuid().ToString("N"));

    /// <summary>
    /// "-" stands for a hidden page, such as the empty right page of a spread with one entry.
    /// </summary>
    static string[] Spread(Book b) => new[] { b.Left, b.Right }
        .Select(t => t.transform.parent.gameObject.activeSelf ? t.text : "-").ToArray();

    /// <summary>
    /// Inactive panels are included, so cards hidden again still count.
    /// </summary>
    static string[] Notices(Book b) => b.Notices.GetComponentsInChildren<AcquisitionNotificationPanel>(true)
        .Select(p => p.transform.Find("Title").GetComponent<TMP_Text>().text).ToArray();

    // ---------------------------------------------------------------- jobs

    [Fact]
    public void Guidebook_WorkbenchShowsTheTabsUnlockedEntriesTwoPagesAtATimeAndCloseLeaves()
    {
        EngineHost.Reset();
        Book b = Load(NewDataPath());
        // Opening moves the camera to the Guidebook scene, hides the shop world and blocks
        // interaction.
        Assert.True(EngineHost.ClickUI(OpenButton));
        Assert.True(b.Guidebook.gameObject.activeSelf);
        Assert.Equal(CameraSceneId.Guidebook, b.Rooms.ActiveScene);
        Assert.False(b.World.activeSelf);
        Assert.False(b.Level.CanInteract);
        Assert.Equal(new[] { "Огонь", "Вода" }, Spread(b));
        // Three symbols are unlocked (1 owned, 2 and 3 open at start), making two spreads. Prev is
        // off on the first.
        Assert.False(b.Prev.interactable);

        Assert.True(EngineHost.ClickUI(NextButton));
        Assert.Equal(new[] { "Ветер", "-" }, Spread(b)); // the locked 6 is not shown
        Assert.False(b.Next.interactable);
        Assert.True(EngineHost.ClickUI(PrevButton));
        Assert.Equal(new[] { "Огонь", "Вода" }, Spread(b));
        Assert.True(EngineHost.ClickUI(ResourcesTab));
        Assert.Equal(new[] { "Трава", "-" }, Spread(b));
        Assert.True(EngineHost.ClickUI(InkTab));
        // Ink 4 is neither owned nor open at start, so its tab shows two hidden pages.
        Assert.Equal(new[] { "-", "-" }, Spread(b));
        Assert.True(EngineHost.ClickUI(SymbolsTab));
        Assert.Equal(new[] { "Огонь", "Вода" }, Spread(b));

        // Closing undoes each change made on opening and returns the camera to CraftRoom.
        Assert.True(EngineHost.ClickUI(CloseButton));
        Assert.False(b.Guidebook.gameObject.activeSelf);
        Assert.Equal(CameraSceneId.CraftRoom, b.Rooms.ActiveScene);
        Assert.True(b.World.activeSelf);
        Assert.True(b.Level.CanInteract);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Unlock_NewInkShowsANoticeAndEntriesJsonKeepsItForTheNextRun()
    {
        EngineHost.Reset();
        string dataPath = NewDataPath();
        Book b = Load(dataPath);

        // Adding the ink, which the inventory did not hold, unlocks entry 4.
        b.Inventory.AddInk(b.Ink, 3);
        EngineHost.Frames(3); // a card a frame; the owned symbol's and resource's come first
        // The card title carries the entry's header after a fixed prefix.
        Assert.Contains("Справочник: Синие чернила", Notices(b));
        var save = JsonUtility.FromJson<EntrySaveData>(File.ReadAllText(Path.Combine(dataPath, "entries.json")));
        // The unlock is already saved to entries.json in the data path.
        Assert.True(save.entries.Single(s => s.id == 4).isUnlocked);

        EngineHost.Reset();
        b = Load(dataPath); // this run's inventory has no ink
        Assert.True(EngineHost.ClickUI(OpenButton));
        Assert.True(EngineHost.ClickUI(InkTab));
        // Entry 4 shows on the ink tab although nothing owns ink in this run. The test expects no
        // card, since every owned entry is already saved as unlocked.
        Assert.Equal(new[] { "Синие чернила", "-" }, Spread(b));
        Assert.Empty(Notices(b));
        Assert.Empty(EngineHost.Exceptions);
    }

    // ---------------------------------------------------------------- rules

    // A broken file counts as missing (defaults, file written again); a saved flag beats startUnlocked.
    [Theory]
    [InlineData("{ broken", new[] { 1, 2, 3, 5 })]
    [InlineData("{\"entries\":[{\"id\":2,\"isUnlocked\":false}]}", new[] { 1, 3, 5 })]
    public void Load_SavedStatesOverrideDefaultsAndABrokenFileFallsBack(string json, int[] unlocked)
    {
        EngineHost.Reset();
        string dataPath = NewDataPath();
        Directory.CreateDirectory(dataPath);
        // In the first row, the defaults unlock 1 and 5 (owned) and 2 and 3 (open at start). In
        // the second row, the saved false for 2 wins, leaving 1, 3 and 5, while entries missing
        // from the file keep their defaults.
        File.WriteAllText(Path.Combine(dataPath, "entries.json"), json);
        Book b = Load(dataPath);

        // The ids are sorted, so the order GetUnlockedEntries returns does not matter.
        Assert.Equal(unlocked, b.Guidebook.GetUnlockedEntries().Select(e => e.Id).OrderBy(id => id));
        // Loading leaves a readable entries.json in both cases.
        Assert.NotNull(JsonUtility.FromJson<EntrySaveData>(File.ReadAllText(Path.Combine(dataPath, "entries.json"))));
        Assert.Empty(EngineHost.Exceptions);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneKit;

/// <summary>
/// The Ui offsets are from the screen centre: SymbolButton x 260 is 960 - 700 (Symbols), InkSwitch
/// is (960 + 700, 540 + 300), FinishButton is (960 + 600, 540 - 400) and ClaimButton is (960, 540 -
/// 400).
/// </summary>
public class CraftDrawingTests
{
    // The main shape button (the drawing area) is 512x512 at the screen centre, one screen pixel a
    // texture pixel; the 256 px ring sprite (radius 96) is stretched 2x onto it.
    const float Cx = 960f, Cy = 540f, Ring = 192f;
    // The symbol and ink panels stack their buttons (a decoy first): the ring and the ink are the second.
    static readonly Vector2 SymbolButton = new Vector2(260f, 390f), InkSwitch = new Vector2(1660f, 840f),
        InkButton = new Vector2(1660f, 440f), FinishButton = new Vector2(1560f, 140f), ClaimButton = new Vector2(960f, 140f);

    /// <summary>
    /// The objects of one loaded scene that the tests read or change; each Load makes a new one.
    /// </summary>
    class Bench
    {
        public CraftSystemV2 Craft;
        public Inventory Inventory;
        public Ink Ink;
        public Guidebook Guidebook;
        public TMP_Text Title;
        public Image Icon;
        public Sprite Burned;
        /// <summary>
        /// Looked up on the craft object at each read rather than stored.
        /// </summary>
        public SigilDrawingSession Session => Craft.GetComponent<SigilDrawingSession>();
        /// <summary>
        /// Counts only the fire ink, the one picked in OpenAndPick; the water ink's 100 units never
        /// enter it.
        /// </summary>
        public int InkLeft => Inventory.GetInkCount(Ink);
    }

    /// <summary>
    /// Passes the floats to SceneKit.Ui as position and size vectors, so Load can list its layout
    /// as plain numbers.
    /// </summary>
    static RectTransform Ui(string name, Transform parent, float x, float y, float w, float h, params Type[] components) =>
        SceneKit.Ui(name, parent, new Vector2(x, y), new Vector2(w, h), components);

    // The crafting scene: level, camera rooms, guidebook, inventory (a dot and the ring symbol, a water ink
    // and the fire ink), the workbench in the main location and CraftSystemV2 with its window, panels and buttons.
    static Bench Load(int inkUnits, SigilStarRatingTable table = null, Sprite sigil = null)
    {
        EngineHost.Reset();
        // Each call gets its own new folder under the temp path, named by a fresh Guid.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH",
            Path.Combine(Path.GetTempPath(), "CraftDrawingTests", Guid.NewGuid().ToString("N")));
        var b = new Bench();
        var main = new GameObject("MainLocation");
        // The level gets a sleep panel, the main location and an empty PhysicalObjects list.
        new GameObject("Level").AddComponent<LevelController>().SetField("sleepPanel", new GameObject("Sleep"))
            .SetField("mainLocation", main).PhysicalObjects = new List<GameObject>();
        Rooms(0f, CameraSceneId.CraftRoom, CameraSceneId.Craft, CameraSceneId.Guidebook);

        // The sigil argument replaces the ring sprite; the outline test passes RingSprite(-1f), a
        // solid disc.
        var symbol = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sprite", sigil ?? RingSprite()).SetField("NameSymbol", "Ring");
        b.Ink = ScriptableObject.CreateInstance<Ink>().SetField("color", Color.red).SetField("elementType", ElementType.Fire);
        var page = ScriptableObject.CreateInstance<EntryDefinition>().SetField("id", 7);
        b.Guidebook = new GameObject("Guidebook").AddComponent<Guidebook>()
            .SetField("entries", new List<EntryDefinition> { page }).SetField("GuidebookWindow", new GameObject("GuidebookWindow"));
        // The Dot symbol and the water ink come first as the decoys, so the ring and the fire ink
        // are each second in their panels, where SymbolButton and InkButton point.
        b.Inventory = new GameObject("Inventory").AddComponent<Inventory>()
            .SetField("inventoryWindows", new List<InventoryWindow>())
            .SetField("sigilSymbols", new List<SigilSymbol> { ScriptableObject.CreateInstance<SigilSymbol>().SetField("NameSymbol", "Dot"), symbol })
            .SetField("inkEntries", new List<InkEntry> { new InkEntry { ink = ScriptableObject.CreateInstance<Ink>()
                .SetField("color", new Color(0f, 0f, 1f)).SetField("elementType", ElementType.Water), count = 100 }, new InkEntry { ink = b.Ink, count = inkUnits } });

        // OpenAndPick presses the mouse at the screen centre to click this workbench.
        var workbench = new GameObject("Workbench");
        workbench.transform.SetParent(main.transform);
        workbench.AddComponent<SpriteRenderer>().sprite = RingSprite();
        workbench.AddComponent<BoxCollider2D>();
        workbench.AddComponent<Clickable2D>();
        workbench.AddComponent<CraftInteraction>();

        // The canvas keeps its default ScreenSpaceOverlay mode, so its raycast uses a null camera
        // and screen pixels are world units.
        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>().transform;
        RectTransform window = Ui("CraftWindow", canvas, 0, 0, 1920, 1080);
        RectTransform shape = Ui("MainShape", window, 0, 0, 512, 512, typeof(Image), typeof(Button));
        RectTransform symbols = Ui("Symbols", window, -700, 0, 200, 600, typeof(VerticalLayoutGroup));
        RectTransform colors = Ui("Colors", window, 700, 0, 200, 400, typeof(VerticalLayoutGroup));
        RectTransform inkSwitch = Ui("InkSwitch", window, 700, 300, 100, 100, typeof(Image), typeof(Button));
        RectTransform finish = Ui("CraftButton", window, 600, -400, 200, 80, typeof(Image), typeof(Button));
        Ui("Label", finish, 0, 0, 200, 80, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>().raycastTarget = false;
        // Created after the other panels and full-screen, so in the raycast it is drawn later and
        // lies on top: while it is active it takes every click on the window.
        RectTransform result = Ui("Result", window, 0, 0, 1920, 1080, typeof(Image));
        b.Icon = Ui("Icon", result, 0, 200, 168, 168, typeof(Image)).GetComponent<Image>();
        b.Title = Ui("Title", result, 0, 50, 600, 60, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        Ui("Description", result, 0, -100, 600, 200, typeof(TextMeshProUGUI));
        RectTransform claim = Ui("ClaimButton", result, 0, -400, 300, 80, typeof(Image), typeof(Button));
        var rewardPanel = result.gameObject.AddComponent<CraftScrollRewardPanel>().SetField("titleText", b.Title)
            .SetField("iconImage", b.Icon).SetField("claimButton", claim.GetComponent<Button>());
        // One prefab serves both the colour buttons and the symbol panel buttons.
        GameObject buttonPrefab = EngineHost.NewPrefab("PanelButton", typeof(RectTransform), typeof(Image), typeof(Button));

        b.Burned = RingSprite();
        var craftObject = new GameObject("Craft");
        // The unlock rule ties the fire element and this ink to page 7, which the first test
        // expects to be unlocked.
        b.Craft = craftObject.AddComponent<CraftSystemV2>()
            .SetField("inventory", b.Inventory).SetField("craftWindow", window.gameObject)
            .SetField("craftButtonRoot", finish.gameObject).SetField("mainShapeButton", shape.GetComponent<Button>())
            .SetField("mainShapeImage", shape.GetComponent<Image>()).SetField("mainSymbolPanel", symbols.gameObject)
            .SetField("colorPanel", colors.gameObject).SetField("colorButtonPrefab", buttonPrefab)
            .SetField("panelButtonPrefab", buttonPrefab).SetField("inkSwitchButtonImage", inkSwitch.GetComponent<Image>())
            .SetField("resultPanel", result.gameObject).SetField("scrollRewardPanel", rewardPanel)
            .SetField("burnedScrollIcon", b.Burned).SetField("sequentialCraftMode", true)
            .SetField("consumeInkWhileDrawing", true).SetField("completionGlowDuration", 0.5f)
            .SetField("guidebookCraftUnlock", ScriptableObject.CreateInstance<GuidebookCraftUnlockConfig>()
                .SetField("rules", new List<GuidebookCraftUnlockConfig.Rule>
                    { new GuidebookCraftUnlockConfig.Rule { mainElement = ElementType.Fire, ink = b.Ink, entry = page } }));
        // Without a table, the craft system keeps whatever star rating it has by default.
        if (table != null) b.Craft.SetField("starRating", table);
        var host = craftObject.AddComponent<CraftWorkbenchHost>().SetField("craftModule", b.Craft);
        // The three buttons call the workbench host through runtime UnityEvent listeners, which
        // EngineHost.ClickUI reaches through Button.
        shape.GetComponent<Button>().onClick.AddListener(host.OpenMainPanel);
        inkSwitch.GetComponent<Button>().onClick.AddListener(host.OpenColorPanel);
        finish.GetComponent<Button>().onClick.AddListener(host.Craft);

        // One frame after loading lets the scene run its first update before any input.
        EngineHost.LoadScene();
        EngineHost.Frame();
        return b;
    }

    // Clicks the workbench in the world, then picks the ring and the ink: drawing starts.
    static void OpenAndPick(Bench b)
    {
        // The press is held for three frames and then released, and the scene is then expected to
        // have switched to the craft camera.
        EngineHost.MoveMouse(new Vector2(Cx, Cy));
        EngineHost.PressMouse();
        EngineHost.Frames(3);
        EngineHost.ReleaseMouse();
        EngineHost.Frame();
        Assert.Equal(CameraSceneId.Craft, CameraSceneController.Instance.ActiveScene);
        // Clicking the shape at the centre opens the symbol panel.
        Assert.True(EngineHost.ClickUI(new Vector2(Cx, Cy)));
        EngineHost.Frame(); // the panel's buttons are laid out at the end of the frame
        Assert.True(EngineHost.ClickUI(SymbolButton));
        // The ink switch opens the colour panel, whose buttons are laid out only on the next
        // frame.
        Assert.True(EngineHost.ClickUI(InkSwitch));
        EngineHost.Frame();
        Assert.True(EngineHost.ClickUI(InkButton));
        EngineHost.Frame();
        Assert.True(b.Craft.IsDrawing);
    }

    // Drags the pressed mouse through the points, one frame each.
    static void Drag(IEnumerable<Vector2> points)
    {
        // The mouse is pressed only at the first point, so the stroke starts there rather than
        // jumping in from the last position.
        bool first = true;
        foreach (Vector2 p in points)
        {
            EngineHost.MoveMouse(p);
            if (first) EngineHost.PressMouse();
            first = false;
            EngineHost.Frame();
        }
        // After release, 0.3 seconds are run so the scene can handle the end of the stroke before
        // the caller's next step.
        EngineHost.ReleaseMouse();
        EngineHost.RunSeconds(0.3f);
    }

    // Along the ring (or another radius) from angle 0, the given part of a full turn, 8 px a frame.
    static IEnumerable<Vector2> Arc(float part, float radius = Ring)
    {
        // 150 steps make a full turn; on the 192 px ring one step is 2π·192 / 150 ≈ 8 px. part
        // 0.75 gives i from 0 to 112, and part 1 gives 151 points whose last one repeats the
        // first, closing the loop.
        for (int i = 0; i <= (int)(150 * part); i++)
        {
            float a = 2f * MathF.PI * i / 150f;
            yield return new Vector2(Cx + radius * MathF.Cos(a), Cy + radius * MathF.Sin(a));
        }
    }

    static void FinishAndWait()
    {
        Assert.True(EngineHost.ClickUI(FinishButton));
        // One second of frames runs after the click before the result panel is read.
        EngineHost.RunSeconds(1f);
    }

    [Fact]
    public void TracingTheShapeCraftsAStarredScrollAndUnlocksTheGuidebookPage()
    {
        Bench b = Load(300);
        OpenAndPick(b);

        Drag(Arc(1f));
        // A full ring costs between 10 and 20 of the 300 ink units.
        Assert.InRange(b.InkLeft, 280, 290);
        Assert.True(b.Craft.GetLiveDrawingAccuracyPercent() >= 90f);

        FinishAndWait();
        Assert.StartsWith("Ring", b.Title.text);
        Assert.True(EngineHost.ClickUI(ClaimButton));
        // The scroll exists only after Claim is clicked.
        Scroll scroll = Assert.Single(b.Inventory.Scrolls);
        Assert.Equal(3, scroll.Stars);
        Assert.Equal(ElementType.Fire, scroll.ElementType);
        Assert.Contains(b.Guidebook.GetUnlockedEntries(), e => e.Id == 7);
        Assert.False(b.Craft.IsDrawing);
        Assert.Empty(EngineHost.Exceptions);
    }

    // Pass mark and star tiers come from the table: -1 stands for the burned scroll.
    [Theory]
    [InlineData(0.75f, 80, null, -1)]
    [InlineData(0.75f, 70, new[] { 95, 5, 50, 2 }, 2)]
    [InlineData(1f, 70, new[] { 95, 5, 50, 2 }, 5)]
    public void AccuracyIsGradedByThePassMarkAndTheStarTiers(float part, int minPass, int[] tiers, int stars)
    {
        // Example: with tiers 95% → 5 stars and 50% → 2 stars, a three-quarter ring passes the 70
        // mark and gets 2 stars, and a full ring gets 5; with mark 80 and no tiers, a
        // three-quarter ring burns.
        var table = new SigilStarRatingTable().SetField("minPassPercent", minPass);
        if (tiers != null)
            table.SetField("tiers", new List<SigilStarTier>
                { new() { minPercent = tiers[0], stars = tiers[1] }, new() { minPercent = tiers[2], stars = tiers[3] } });
        Bench b = Load(300, table);
        OpenAndPick(b);

        Drag(Arc(part));
        FinishAndWait();
        Assert.True(EngineHost.ClickUI(ClaimButton));
        if (stars < 0)
            Assert.Empty(b.Inventory.Scrolls);
        else
            Assert.Equal(stars, Assert.Single(b.Inventory.Scrolls).Stars);
    }

    // A solid disc shows its outline in the preview; tracing that outline completes the shape.
    [Fact]
    public void TracingTheOutlineOfASolidShapeCraftsAStarredScroll()
    {
        Bench b = Load(300, sigil: RingSprite(-1f));
        OpenAndPick(b);

        // The drag runs along radius 200, outside the 192 px ring, to follow the disc's outline.
        Drag(Arc(1f, 200f));
        FinishAndWait();
        Assert.True(EngineHost.ClickUI(ClaimButton));
        Assert.Equal(3, Assert.Single(b.Inventory.Scrolls).Stars);
    }

    // With a minimum paint distance of 4 px, a stroke moving 1 px a frame is still painted all along.
    [Fact]
    public void ASlowStrokeIsPaintedAlongItsWholeLength()
    {
        Bench b = Load(300);
        OpenAndPick(b);
        // The distance is raised after drawing has started, so it holds for the slow stroke.
        var canvas = UnityEngine.Object.FindFirstObjectByType<UIDrawingCanvas>().SetField("minPaintDistancePixels", 4f);

        var slow = new List<Vector2>();
        // 41 points, 1 px apart, straight up from the ring's rightmost point (Cx + 192, Cy).
        for (int i = 0; i <= 40; i++)
            slow.Add(new Vector2(Cx + Ring, Cy + i));
        Drag(slow);
        // The buffer is 512 pixels wide with the centre at 256, so the last point (Cy + 40) falls
        // at row 296, column 448.
        Assert.True(canvas.PixelBuffer[(256 + 40) * 512 + 256 + (int)Ring].a > 0);
    }

    [Fact]
    public void AScribbleAwayFromTheShapeBurnsTheScroll()
    {
        Bench b = Load(300);
        OpenAndPick(b);

        // Strokes across the whole area: enough of the ring is crossed for Finish to show, but
        // most of the ink lies away from it.
        var zigzag = new List<Vector2>();
        // Thirteen points step 40 px from x 720 to 1200 while y alternates 240 px below and above
        // the centre.
        for (int i = 0; i <= 12; i++)
            zigzag.Add(new Vector2(Cx - 240f + 40f * i, i % 2 == 0 ? Cy - 240f : Cy + 240f));
        Drag(zigzag);
        Assert.InRange(b.Craft.GetLiveDrawingAccuracyPercent(), 1f, 69f);
        FinishAndWait();

        // The title and the icon are the ones set for a burned scroll.
        Assert.Equal("Сгоревший свиток", b.Title.text);
        Assert.Same(b.Burned, b.Icon.sprite);
        Assert.True(EngineHost.ClickUI(ClaimButton));
        Assert.Empty(b.Inventory.Scrolls);
        Assert.Empty(b.Guidebook.GetUnlockedEntries());
    }

    // Ink for about 86% of the ring: drawing stops there; Finish then grades what is painted,
    // unless ink was topped up, when it resumes drawing.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RunningOutOfInkStopsDrawingAndFinishUsesWhatIsPainted(bool toppedUp)
    {
        // Twelve ink units run out before a full turn is drawn.
        Bench b = Load(12);
        OpenAndPick(b);

        Drag(Arc(1f));
        Assert.Equal(0, b.InkLeft);
        Assert.False(b.Session.IsDrawingActive);
        Assert.Equal("Чернила закончились", b.Title.text);
        // Claim closes the result panel that showed the out-of-ink title.
        Assert.True(EngineHost.ClickUI(ClaimButton));
        if (toppedUp)
            b.Inventory.AddInk(b.Ink, 5);

        FinishAndWait();
        if (toppedUp)
        {
            Assert.True(b.Session.IsDrawingActive);
            Assert.False(b.Session.IsPainting); // the stroke cut off by the ink-out is over
            Assert.True(b.Craft.IsDrawing);
            // The Title's parent is the Result panel, which stays hidden while drawing resumes.
            Assert.False(b.Title.transform.parent.gameObject.activeSelf);
            return;
        }
        Assert.True(EngineHost.ClickUI(ClaimButton));
        // The part painted before the ink ran out is graded on its own and earns 2 stars.
        Assert.Equal(2, Assert.Single(b.Inventory.Scrolls).Stars);
    }
}

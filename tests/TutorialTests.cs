/*
 * Tests for the tutorial controller, run through an engine host. Each test resets the host, moves
 * saves to a new temp folder, builds hidden tutorial steps over a canvas with a dim overlay, loads
 * the scene, and then clicks, drags or steps frames. It then checks which step is showing, the
 * saved progress and side effects such as camera travel or crafted scrolls. Saved progress under
 * "TutorialProgress" is a bit mask with bit i set once step i is finished. Fields are set by name
 * before LoadScene, so components see them when they start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneKit;

public class TutorialTests
{
    /// <summary>
    /// Screen points on a 1920x1080 screen. Ui positions are offsets from the canvas center, so a
    /// screen point p is placed at p - Center; NextButton, for example, sits at offset (0, 460).
    /// </summary>
    static readonly Vector2 Center = new Vector2(960f, 540f);
    static readonly Vector2 NextButton = new Vector2(960f, 1000f);
    /// <summary>
    /// Finish is at offset (600, -400) and Claim at (0, -400). SymbolButton lies at offset (-700,
    /// 0), which is where the Symbols panel of the workbench sits.
    /// </summary>
    static readonly Vector2 Finish = new Vector2(1560f, 140f), Claim = new Vector2(960f, 140f), SymbolButton = new Vector2(260f, 540f);

    // A fresh save folder, so PlayerPrefs start empty and outlive Reset within the test.
    static void NewSaveFolder()
    {
        // The "N" Guid format gives 32 hex digits and no hyphens, so each test gets its own folder
        // and sees no progress saved by another test.
        string dir = Path.Combine(Path.GetTempPath(), "tutorial-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // Later PlayerPrefs reads and writes go to this folder. The first test relies on Reset
        // keeping it when it checks that progress survives a restart.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
    }

    static Button NewButton(string name, Transform parent, Vector2 position, float size, Action onClick)
    {
        var button = Ui(name, parent, position, new Vector2(size, size), typeof(Image), typeof(Button)).GetComponent<Button>();
        // The lambda calls the given action on every click of the square button.
        button.onClick.AddListener(() => onClick());
        return button;
    }

    // A canvas with the dim and one step per hole position (null: a step without dim), all hidden;
    // each step's hint has a Next button at the top that the scene wires to the controller.
    static TutorialController NewTutorial(out Transform canvas, params Vector2?[] holes)
    {
        // Unity UI clicks are only delivered through an EventSystem in the scene.
        new GameObject("EventSystem", typeof(EventSystem));
        canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        var controller = new GameObject("Tutorial").AddComponent<TutorialController>();
        // The dim is created before the steps, so each later sibling (step hints and holes) draws
        // above it. Buttons meant to sit under the dim are moved to the first sibling slot for the
        // same reason.
        var dim = Stretch(Ui("Dim", canvas, Vector2.zero, Vector2.zero, typeof(Image), typeof(TutorialDimBlocker)));
        var steps = new TutorialStep[holes.Length];
        for (int i = 0; i < holes.Length; i++)
        {
            var step = Stretch(Ui("Step" + i, canvas, Vector2.zero, Vector2.zero)).gameObject.AddComponent<TutorialStep>();
            // At offset NextButton - Center inside a stretched step, the 300x120 hint centers on
            // NextButton. Its 100 px Next button then lies under a click at that point.
            var hint = Ui("Hint", step.transform, NextButton - Center, new Vector2(300f, 120f), typeof(Image));
            NewButton("Next", hint, Vector2.zero, 100f, controller.Next);
            // SetField returns its target, so calls chain. A step gets the dim only when a hole
            // position is given.
            step.SetField("hintPanel", hint.gameObject).SetField("showDimOverlay", holes[i].HasValue);
            if (holes[i].HasValue)
                step.SetField("hole", Ui("Hole", step.transform, holes[i].Value, new Vector2(100f, 100f), typeof(Image)));
            // Steps start hidden; only the controller shows one, so Shown reads the controller's
            // choice.
            step.gameObject.SetActive(false);
            steps[i] = step;
        }

        dim.gameObject.SetActive(false);
        // Reflection wiring by field name; the controller is returned so callers can chain more
        // fields.
        return controller.SetField("steps", steps).SetField("dimRoot", dim.gameObject)
            .SetField("dimBlocker", dim.GetComponent<TutorialDimBlocker>());
    }

    // The shop's day counter and the camera with a spot per scene id given, the first one initial.
    static void NewShopAndCamera(params CameraSceneId[] scenes)
    {
        // CustomerManager is the day counter that the travel test moves with DebugJumpToDay.
        new GameObject("Customers").AddComponent<CustomerManager>().SetField("spritesRender", new CharacterSpritesRender());
        Rooms(20f, scenes);
    }

    static bool[] Shown(TutorialController controller) =>
        Array.ConvertAll((TutorialStep[])EngineHost.GetField(controller, "steps"), s => s.gameObject.activeSelf);

    // The sale room under a three-step tutorial that plays on enable: step 0's hole is on a counter
    // button, step 1's on the door to the craft room (travel unlocked at step 1), step 2 has no dim.
    static TutorialController LoadShopTutorial(Action onCounter, out Button door)
    {
        // Step 0's hole is at the center over the counter, step 1's at offset (-600, 0) over the
        // door, and step 2 has none.
        var tutorial = NewTutorial(out Transform canvas, Vector2.zero, new Vector2(-600f, 0f), null)
            .SetField("playOnEnable", true).SetField("sceneTravelUnlockStepIndex", 1);
        // The 400 px counter covers both the hole and the point 150 px to its right. Moving it to
        // the first sibling keeps it under the dim.
        NewButton("Counter", canvas, Vector2.zero, 400f, onCounter).transform.SetAsFirstSibling();
        door = NewButton("Door", canvas, new Vector2(-600f, 0f), 100f, () => { });
        door.transform.SetAsFirstSibling();
        // Clicking the door asks to travel to the craft room; whether it goes depends on the
        // unlock step.
        door.gameObject.AddComponent<SceneChangeButton>().SetField("targetScene", CameraSceneId.CraftRoom);
        NewShopAndCamera(CameraSceneId.SaleRoom, CameraSceneId.CraftRoom);
        EngineHost.LoadScene();
        // After two frames the first unfinished step is showing, as each caller checks.
        EngineHost.Frames(2);
        return tutorial;
    }

    [Fact]
    public void StepsPlayInOrderUnderTheDimHoleKeepProgressAndOpenTravelAtTheirStep()
    {
        EngineHost.Reset();
        NewSaveFolder();
        int counterClicks = 0;
        var tutorial = LoadShopTutorial(() => counterClicks++, out Button door);
        var dim = (GameObject)EngineHost.GetField(tutorial, "dimRoot");
        // With no saved progress, play on enable starts at step 0 with its dim.
        Assert.Equal(new[] { true, false, false }, Shown(tutorial));
        Assert.True(dim.activeSelf);

        // Inside the hole the click reaches the counter; beside it, still over the counter, the dim takes it.
        Assert.True(EngineHost.ClickUI(Center));
        Assert.False(EngineHost.ClickUI(Center + new Vector2(150f, 0f)));
        Assert.Equal(1, counterClicks);

        // On the first day the craft room stays closed until step 1 is shown.
        Assert.False(door.interactable);
        Assert.False(CameraSceneController.Instance.CanTravelToScene(CameraSceneId.CraftRoom));
        // Next sits on the hint, and the hint has no dim over it.
        Assert.True(EngineHost.ClickUI(NextButton));
        EngineHost.Frames(2);
        Assert.Equal(new[] { false, true, false }, Shown(tutorial));
        // Only bit 0 is set: step 0 is done and step 1, though shown, is not.
        Assert.Equal(0b1, PlayerPrefs.GetInt("TutorialProgress"));

        // Step 1's hole is over the door, which is now open.
        Assert.True(door.interactable);
        Assert.True(EngineHost.ClickUI(SceneKit.Center(door)));
        // Travel to the craft room takes time, so two seconds pass before the active scene is
        // checked.
        EngineHost.RunSeconds(2f);
        Assert.Equal(CameraSceneId.CraftRoom, CameraSceneController.Instance.ActiveScene);

        // Step 2 shows its hint without the dim.
        Assert.True(EngineHost.ClickUI(NextButton));
        Assert.Equal(new[] { false, false, true }, Shown(tutorial));
        Assert.False(dim.activeSelf);
        // Showing step 2 marks step 1 done (bits 0 and 1). Step 2 stays unfinished, so it reopens
        // on the next run.
        Assert.Equal(0b11, PlayerPrefs.GetInt("TutorialProgress"));
        Assert.Empty(EngineHost.Exceptions);

        // The next run resumes at the first unfinished step.
        EngineHost.Reset();
        tutorial = LoadShopTutorial(() => { }, out _);
        Assert.Equal(new[] { false, false, true }, Shown(tutorial));
    }

    [Theory]
    [InlineData(true, 60f, 0f, true)]      // within the 50 px radius plus 12 px padding
    [InlineData(true, 70f, 0f, false)]
    [InlineData(true, 50f, 50f, false)]    // the corner of the hole rect lies outside the circle
    [InlineData(false, 50f, 50f, true)]    // a square hole takes it in
    [InlineData(false, 0f, 70f, false)]
    public void DimPassesClicksOnlyWithinTheHole(bool circular, float dx, float dy, bool reachesButton)
    {
        EngineHost.Reset();
        NewSaveFolder();
        int clicks = 0;
        var tutorial = NewTutorial(out Transform canvas, Vector2.zero).SetField("playOnEnable", true);
        NewButton("Under", canvas, Vector2.zero, 400f, () => clicks++).transform.SetAsFirstSibling();
        // The hole shape is set before LoadScene, so the mask is drawn with it.
        var blocker = ((Component)EngineHost.GetField(tutorial, "dimBlocker")).SetField("circularHole", circular);
        EngineHost.LoadScene();
        EngineHost.Frames(2);

        Vector2 point = Center + new Vector2(dx, dy);
        EngineHost.ClickUI(point);
        Assert.Equal(reachesButton ? 1 : 0, clicks);
        // The drawn mask (512 px over the 1920x1080 screen) is clear where the click passes.
        Texture2D mask = blocker.GetComponent<Image>().sprite.texture;
        // Maps the screen point to a texel of the 512 px square mask, scaling x and y separately.
        // The center (960, 540) gives (255.5, 255.5), which Mathf.RoundToInt rounds to (256, 256).
        // The index is then row y times 512 plus column x.
        Vector2 uv = point / new Vector2(1920f, 1080f) * 511f;
        Assert.Equal(reachesButton, mask.GetPixels32()[Mathf.RoundToInt(uv.y) * 512 + Mathf.RoundToInt(uv.x)].a < 128);
    }

    [Theory]
    [InlineData(0b010, 0)]     // the start step is not done: it plays from there
    [InlineData(0b101, 1)]     // the first unfinished step, not the one after the last finished
    [InlineData(0b111, -1)]    // all done: nothing starts
    public void AutoStartResumesAtTheFirstUnfinishedSavedStep(int savedProgress, int expectedStep)
    {
        EngineHost.Reset();
        NewSaveFolder();
        // Progress is saved before the scene loads, so play on enable reads it at its first frame.
        PlayerPrefs.SetInt("TutorialProgress", savedProgress);
        var tutorial = NewTutorial(out _, Vector2.zero, Vector2.zero, Vector2.zero).SetField("playOnEnable", true);
        EngineHost.LoadScene();
        EngineHost.Frame();

        // CurrentStepIndex is -1 when no step plays.
        Assert.Equal(expectedStep, tutorial.CurrentStepIndex);
        // Every step here has a hole, so the dim blocker is active exactly when a step started.
        Assert.Equal(expectedStep >= 0, ((Component)EngineHost.GetField(tutorial, "dimBlocker")).gameObject.activeSelf);
    }

    [Theory]
    [InlineData(0, CameraSceneId.CraftRoom, false, false)]
    [InlineData(0, CameraSceneId.CraftRoom, true, true)]
    [InlineData(0, CameraSceneId.Street1, false, true)]     // only the craft area is locked
    [InlineData(1, CameraSceneId.CraftRoom, false, true)]   // and only on the first day
    public void CraftAreaTravelWaitsForTheUnlockStepOnTheFirstDay(int day, CameraSceneId target, bool unlockStepShown, bool travels)
    {
        EngineHost.Reset();
        NewSaveFolder();
        // Step 1 is the unlock step; play on enable is off, so only StartTutorial shows a step.
        var tutorial = NewTutorial(out _, Vector2.zero, Vector2.zero).SetField("sceneTravelUnlockStepIndex", 1);
        NewShopAndCamera(CameraSceneId.SaleRoom, target);
        EngineHost.LoadScene();
        EngineHost.Frame();
        CustomerManager.Instance.DebugJumpToDay(day);
        // Starting straight at step 1 shows the unlock step without going through step 0.
        tutorial.StartTutorial(unlockStepShown ? 1 : 0);

        CameraSceneController.Instance.TeleportCameraToScene(target);
        // A refused trip leaves the camera in the sale room, the first scene given and so the
        // initial one.
        Assert.Equal(travels ? target : CameraSceneId.SaleRoom, CameraSceneController.Instance.ActiveScene);
    }

    [Theory]
    [InlineData("frame", false, true)]
    [InlineData("frame", true, false)]
    [InlineData("forced frame", true, true)]
    [InlineData("trigger", false, true)]
    public void StepsStartedFromOutsideSkipFinishedOnesUnlessForced(string starter, bool stepDone, bool shown)
    {
        EngineHost.Reset();
        NewSaveFolder();
        // Bit 1 marks step 1, the step every starter here asks for, as done.
        PlayerPrefs.SetInt("TutorialProgress", stepDone ? 0b10 : 0);
        var tutorial = NewTutorial(out _, Vector2.zero, Vector2.zero);
        var trigger = new GameObject("Trigger").AddComponent<TutorialStepTrigger>().SetField("stepIndex", 1);
        var dialogue = new GameObject("Dialogue").AddComponent<DialogueWindowRuntime>();
        EngineHost.LoadScene();
        EngineHost.Frame();

        var frame = ScriptableObject.CreateInstance<TutorialFrame>().SetField("stepIndex", 1)
            .SetField("forceShowEvenIfCompleted", starter == "forced frame");
        // "frame" and "forced frame" go through the dialogue window, "trigger" through the step
        // trigger.
        if (starter.EndsWith("frame"))
            dialogue.StartDialog(frame, "Mentor");
        else
            trigger.Trigger();

        // A skipped start leaves nothing playing, so the index is -1 and step 1 stays hidden.
        Assert.Equal(shown ? 1 : -1, tutorial.CurrentStepIndex);
        Assert.Equal(shown, Shown(tutorial)[1]);
    }

    [Fact]
    public void PassthroughForwardsTheClickToTheButtonAndTheWorldObjectUnderIt()
    {
        EngineHost.Reset();
        NewSaveFolder();
        int clicks = 0;
        var tutorial = NewTutorial(out Transform canvas, Vector2.zero, Vector2.zero);
        NewButton("Button", canvas, Vector2.zero, 100f, () => clicks++);
        // The stretched backdrop lies above the button, so the click reaches the button only
        // through the passthrough.
        Stretch(Ui("Backdrop", canvas, Vector2.zero, Vector2.zero, typeof(Image)));
        Ui("Passthrough", canvas, Vector2.zero, new Vector2(100f, 100f), typeof(Image), typeof(TutorialPassthroughClick))
            .GetComponent<TutorialPassthroughClick>().SetField("stepIndex", 1);
        NewShopAndCamera(CameraSceneId.SaleRoom, CameraSceneId.Street1);
        // A world object with a collider and a move to Street1, under the same screen point as the
        // passthrough.
        var gate = new GameObject("Gate", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Clickable2D), typeof(MovingInteraction));
        gate.GetComponent<MovingInteraction>().SetField("sceneId", CameraSceneId.Street1);
        EngineHost.LoadScene();
        EngineHost.Frame();

        Assert.True(EngineHost.ClickUI(Center));
        EngineHost.Frames(2);
        // The passthrough's stepIndex decides the step shown after the click, even with no step
        // playing before it.
        Assert.Equal(1, tutorial.CurrentStepIndex);
        Assert.Equal(1, clicks);
        Assert.Equal(CameraSceneId.Street1, CameraSceneController.Instance.ActiveScene);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TutorialFinishedThroughItsPassthroughStepStartsNothingOnRestart()
    {
        EngineHost.Reset();
        NewSaveFolder();
        var tutorial = LoadShopTutorial(() => { }, out Button door);
        // Step 1 moves on to step 2 by a passthrough over the door, not by its Next.
        Ui("Passthrough", ((TutorialStep[])EngineHost.GetField(tutorial, "steps"))[1].transform, new Vector2(-600f, 0f),
            new Vector2(100f, 100f), typeof(Image), typeof(TutorialPassthroughClick)).GetComponent<TutorialPassthroughClick>().SetField("stepIndex", 2);
        Assert.True(EngineHost.ClickUI(NextButton));
        EngineHost.Frames(2);
        // The click goes through to the door, so the camera still travels.
        Assert.True(EngineHost.ClickUI(SceneKit.Center(door)));
        EngineHost.RunSeconds(2f);
        Assert.Equal(CameraSceneId.CraftRoom, CameraSceneController.Instance.ActiveScene);
        Assert.True(EngineHost.ClickUI(NextButton));
        // Next on the last step ends the tutorial.
        Assert.False(tutorial.IsPlaying);

        EngineHost.Reset();
        tutorial = LoadShopTutorial(() => { }, out _);
        // Nothing restarts, so the save counts step 1, which was left by its passthrough, as done.
        Assert.False(tutorial.IsPlaying);
        Assert.Equal(new[] { false, false, false }, Shown(tutorial));
    }

    // The open workbench (ring symbol, sequential mode) on its own canvas under an eight-step
    // tutorial bridged with the default step indices: step 4's hole is on Finish, steps 5 and 6 have
    // theirs on the claim button.
    static TutorialController NewDrawingTutorial(bool inkFits, out CraftSystemV2 craft, out Inventory inventory)
    {
        Transform canvas = new GameObject("CraftCanvas", typeof(RectTransform), typeof(Canvas)).transform;
        RectTransform window = Ui("CraftWindow", canvas, Vector2.zero, new Vector2(1920f, 1080f));
        // Clicking the 512 px main shape at the center opens the symbol panel; see the listener
        // below.
        RectTransform shape = Ui("MainShape", window, Vector2.zero, new Vector2(512f, 512f), typeof(Image), typeof(Button));
        RectTransform symbols = Ui("Symbols", window, new Vector2(-700f, 0f), new Vector2(200f, 600f));
        RectTransform finish = Ui("Finish", window, Finish - Center, new Vector2(200f, 80f), typeof(Image), typeof(Button));
        RectTransform result = Ui("Result", window, Vector2.zero, new Vector2(1920f, 1080f), typeof(Image));
        var title = Ui("Title", result, new Vector2(0f, 50f), new Vector2(600f, 60f), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        var claim = Ui("ClaimButton", result, Claim - Center, new Vector2(300f, 80f), typeof(Image), typeof(Button));
        var ring = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sprite", RingSprite())
            .SetField("inkRequirement", SigilInkRequirementMode.SpecificElements)
            .SetField("requiredElements", new List<ElementType> { inkFits ? ElementType.Fire : ElementType.Water });
        var ink = ScriptableObject.CreateInstance<Ink>().SetField("color", Color.red).SetField("elementType", ElementType.Fire);
        inventory = new GameObject("Inventory").AddComponent<Inventory>()
            .SetField("inventoryWindows", new List<InventoryWindow>())
            .SetField("sigilSymbols", new List<SigilSymbol> { ring })
            .SetField("inkEntries", new List<InkEntry> { new InkEntry { ink = ink, count = 0 } });
        var bench = new GameObject("Craft");
        bench.AddComponent<SigilDrawingSession>().SetField("textureSize", 128);
        craft = bench.AddComponent<CraftSystemV2>()
            .SetField("inventory", inventory).SetField("craftWindow", window.gameObject)
            .SetField("craftButtonRoot", finish.gameObject).SetField("mainShapeButton", shape.GetComponent<Button>())
            .SetField("mainShapeImage", shape.GetComponent<Image>()).SetField("mainSymbolPanel", symbols.gameObject)
            .SetField("panelButtonPrefab", EngineHost.NewPrefab("SymbolButton", typeof(RectTransform), typeof(Image), typeof(Button)))
            .SetField("resultPanel", result.gameObject).SetField("sequentialCraftMode", true).SetField("completionGlowDuration", 0.5f)
            .SetField("scrollRewardPanel", result.gameObject.AddComponent<CraftScrollRewardPanel>()
                .SetField("titleText", title).SetField("claimButton", claim.GetComponent<Button>()));
        shape.GetComponent<Button>().onClick.AddListener(craft.OpenMainPanel);
        finish.GetComponent<Button>().onClick.AddListener(craft.Craft);

        Vector2? noHole = null;
        // The typed null lets the no-hole entries sit in the params array of Vector2?.
        var controller = NewTutorial(out _, noHole, noHole, noHole, noHole, Finish - Center, Claim - Center, Claim - Center, noHole);
        new GameObject("Bridge").AddComponent<CraftDrawingTutorialBridge>()
            .SetField("tutorial", controller).SetField("craft", craft).SetField("tutorialInk", ink);
        return controller;
    }

    // Drags the pressed mouse along the part of the ring (radius 192 px on screen), one frame a point.
    static void TraceRing(float part)
    {
        // The stroke starts at angle 0 on the circle and goes counter-clockwise.
        EngineHost.MoveMouse(Center + new Vector2(192f, 0f));
        EngineHost.PressMouse();
        // Part 0.3 gives i from 0 to 18, 19 points covering 108 degrees. Part 1 gives 61 points, a
        // full turn back to the start.
        for (int i = 0; i <= (int)(60 * part); i++)
        {
            float a = 2f * Mathf.PI * i / 60f;
            EngineHost.MoveMouse(Center + 192f * new Vector2(Mathf.Cos(a), Mathf.Sin(a)));
            EngineHost.Frame();
        }
        EngineHost.ReleaseMouse();
        // Two frames after release give the drawing time to be scored.
        EngineHost.Frames(2);
    }

    [Theory]
    [InlineData(true, 7, 0b1111111)]   // a pass goes on past both after-draw steps, all before them done
    [InlineData(false, 3, 0b1000111)]  // a burned scroll goes back to the drawing step, still open
    public void DrawingStepsAllowFinishAtSeventyPercentAndLeadOnByTheResult(bool inkFits, int stepAfterClaim, int progress)
    {
        EngineHost.Reset();
        NewSaveFolder();
        // Steps 0 to 2 are already done, and the test starts at step 3, the drawing step.
        PlayerPrefs.SetInt("TutorialProgress", 0b111);
        var tutorial = NewDrawingTutorial(inkFits, out CraftSystemV2 craft, out Inventory inventory);
        EngineHost.LoadScene();
        craft.OpenCraftWindow();
        tutorial.StartTutorial(3);
        EngineHost.Frame();

        // The first click opens the symbol panel; the second picks the ring and starts drawing.
        Assert.True(EngineHost.ClickUI(Center));
        Assert.True(EngineHost.ClickUI(SymbolButton));
        EngineHost.Frame();
        Assert.True(craft.IsDrawing);
        TraceRing(0.3f);
        Assert.True(craft.GetLiveDrawingAccuracyPercent() < 70f);
        Assert.Equal(3, tutorial.CurrentStepIndex);
        // Below 70 percent the Finish button stays hidden and the step does not advance.
        Assert.False(((GameObject)EngineHost.GetField(craft, "craftButtonRoot")).activeSelf);

        TraceRing(1f);
        Assert.True(craft.GetLiveDrawingAccuracyPercent() >= 70f);
        Assert.Equal(4, tutorial.CurrentStepIndex);
        Assert.True(EngineHost.ClickUI(Finish));
        // The extra time covers the 0.5 s completion glow before the result shows.
        EngineHost.RunSeconds(1f);
        // A pass shows step 5 and a burn shows step 6. Neither saves progress yet, so the mask
        // stays 0b111.
        Assert.Equal(inkFits ? 5 : 6, tutorial.CurrentStepIndex);
        Assert.Equal(0b111, PlayerPrefs.GetInt("TutorialProgress"));

        Assert.True(EngineHost.ClickUI(Claim));
        EngineHost.Frame();
        Assert.Equal(stepAfterClaim, tutorial.CurrentStepIndex);
        // After a pass, bits 0 to 6 are set. After a burn only step 6 is added to 0b111, so steps
        // 3 to 5 stay open.
        Assert.Equal(progress, PlayerPrefs.GetInt("TutorialProgress"));
        Assert.Equal(inkFits ? 1 : 0, inventory.Scrolls.Count);
        if (!inkFits)
        {
            // After a burn the drawing can be started again, still in tutorial craft mode.
            Assert.True(EngineHost.ClickUI(Center));
            Assert.True(EngineHost.ClickUI(SymbolButton));
            EngineHost.Frame();
            Assert.True(craft.IsDrawing && craft.IsTutorialCraftMode);
        }

        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ASaveWithTheDrawingStepsOpenResumesAtTheDrawingStepWithItsInk()
    {
        EngineHost.Reset();
        NewSaveFolder();
        // Steps 0 to 2 and 6 are done, the same state a burned scroll leaves behind.
        PlayerPrefs.SetInt("TutorialProgress", 0b1000111);
        var tutorial = NewDrawingTutorial(false, out _, out Inventory inventory).SetField("playOnEnable", true);
        EngineHost.LoadScene();
        EngineHost.Frame();
        Assert.Equal(3, tutorial.CurrentStepIndex);
        // The inventory began with none of this ink, so resuming at the drawing step gave it 100.
        Assert.Equal(100, inventory.InkEntries[0].count);
        Assert.Empty(EngineHost.Exceptions);
    }
}

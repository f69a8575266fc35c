// The start: does Unity's part for the game's shop scene. It builds the scene of day one in code
// with the stand-in's host API (objects, components, inspector fields, a few plain sample assets,
// the buttons' listeners), loads it, runs frames and prints what the player sees whenever it
// changes; then the program ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Parent of every top-level UI object. It is assigned in Main before the first Dialogue call,
    /// because Dialogue places its panels under it.
    /// </summary>
    static Transform canvas;
    /// <summary>
    /// One entry per Dialogue call, in creation order. Run walks them each frame to print the
    /// speaker, the line and every option of each active panel.
    /// </summary>
    static readonly List<(GameObject panel, TMP_Text who, TMP_Text line, Transform options)> dialogues = new();
    /// <summary>
    /// Run reads these each frame: dayText supplies the text after "Day", and blockedText is
    /// printed while its panel is active.
    /// </summary>
    static TMP_Text dayText, blockedText;
    static GameObject sleepPanel, blockedPanel, craftWindow;
    static Transform notices;
    /// <summary>
    /// Notification cards already printed. HashSet.Add returns false for a card seen before, so a
    /// card that stays under notices for many frames is printed once.
    /// </summary>
    static readonly HashSet<Transform> noticed = new();
    /// <summary>
    /// The last view printed. It starts null, so the first frame's view always differs from it and
    /// is printed.
    /// </summary>
    static string shown;

    /// <summary>
    /// Builds the whole scene, loads it, runs one second of frames, then quits and removes the save
    /// folder. The exit code is 0 when EngineHost recorded no exceptions and 1 otherwise.
    /// </summary>
    static int Main()
    {
        // A new folder name per run (Guid format "N" is 32 hex digits without hyphens) keeps each
        // run's saves apart. It is passed on through UNITY_PERSISTENT_DATA_PATH before
        // EngineHost.Reset.
        string saves = Path.Combine(Path.GetTempPath(), "ShopGameExample", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saves);
        EngineHost.Reset();
        // One 8x8 texture serves every sample sprite: full rect, centred pivot, 4 pixels per unit,
        // so each sprite spans 8 / 4 = 2 world units a side.
        Sprite blank = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f), 4f);

        // Sample assets: an ink, a sigil symbol, a resource, a story visitor and a random-visitor
        // template with their dialogue frames, and the visitor generation config.
        var ink = Asset<Ink>().SetField("inkName", "Red ink").SetField("color", Color.red).SetField("elementType", ElementType.Fire);
        var flame = Asset<SigilSymbol>().SetField("NameSymbol", "Flame").SetField("sigilId", "flame").SetField("sprite", blank);
        var herb = Asset<Resource>().SetField("resourceName", "Herb").SetField("icon", blank);
        // A null next frame: choosing Goodbye passes null on, which CustomerDialogueManager hands
        // to the runtime as the end of the dialogue.
        DialogueButton bye = Option("Goodbye", null);
        // Sell leads to a SellFrame, so the thank-you line appears only once a sale goes through.
        // With nothing sellable on the counter, CustomerDialogueManager leaves the dialogue where
        // it is.
        var sell = Option("Sell", Asset<SellFrame>().SetField("nextFrameAfterSell", Line("Thank you, it is warm already!", bye)))
            .SetField("reputationChange", 2);
        // The opening frame offers Sell or a refusal. Its single scroll requirement names the
        // flame symbol, the same symbol the player's starting scroll carries.
        var mira = Asset<StoryCustomer>().SetField("customerName", "Mira")
            .SetField("characterSprites", new CharacterSprites { Body = blank })
            .SetField("dialogueFrame", Line("Good morning! I need a flame scroll.",
                    sell, Option("I have none", Line("Another time, then.", bye)))
                .SetField("scrollRequirements", new[] { Asset<ScrollRequirement>().SetField("sigilSymbol", flame) }));
        // Template for random visitors: a body pool holding the one blank sprite, and two dialogue
        // frames that each close with an option whose next frame is null.
        var passerBy = Asset<RandomCustomer>().SetField("customerName", "Passer-by")
            .SetField("body", new RandomCustomer.LayerPool { Sprites = { blank } })
            .SetField("dialogueFrameSet", Asset<DialogueFrameSet>().SetField("dialogueFrames", new List<DialogueFrame>
                { Line("Just looking around.", Option("Welcome!", null)), Line("What a cosy shop.", Option("Thank you!", null)) }));
        // One random visitor on top of the scheduled story visitor Mira.
        var visitors = Asset<ShopVisitorGenerationConfig>().SetField("baseRandomVisitors", 1)
            .SetField("randomVisitorTemplate", passerBy)
            .SetField("scheduledStoryCustomers", new List<ScheduledStoryCustomerEntry> { new() { Customer = mira } });

        // Money first: the dialogue runtimes subscribe to it when they wake.
        new GameObject("CurrencyManager").AddComponent<CurrencyManager>();
        // Needed for sales: without an instance, TrySellCounterItem prices a scroll at 0.
        new GameObject("ScrollPriceCalculator").AddComponent<ScrollPriceCalculator>();
        canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        // Without an EventSystem the UI buttons get no pointer input.
        new GameObject("EventSystem", typeof(EventSystem));

        // The level before the camera: the camera's first placement calls LevelController.Instance.
        sleepPanel = Ui("SleepPanel", canvas, 0, 0, 1920, 1080, typeof(Image));
        blockedPanel = Ui("SleepBlockedPanel", canvas, 0, -300, 900, 80, typeof(Image));
        blockedText = Text("Message", blockedPanel.transform, 0, 0, 900, 80);
        var level = new GameObject("LevelController").AddComponent<LevelController>().SetField("sleepPanel", sleepPanel)
            .SetField("sleepBlockedPanel", blockedPanel).SetField("sleepBlockedMessageText", blockedText);
        // Given an empty list rather than left null.
        level.PhysicalObjects = new List<GameObject>();

        // The camera and a spot per location used; it starts in the sale room.
        var cameraObject = new GameObject("Main Camera", typeof(Camera));
        // At z = -10 the camera sits in front of the sprites, which are placed at z = 0.
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        var spots = new List<CameraSceneSpot>();
        // Spots lie 20 units apart: four rooms along x, and the ink shop above the sale room at y
        // = 20. The bed, workbench and door below are placed near these spots.
        foreach (var (id, x, y) in new[] { (CameraSceneId.SaleRoom, 0f, 0f), (CameraSceneId.CraftRoom, 20f, 0f),
                     (CameraSceneId.Craft, 40f, 0f), (CameraSceneId.Guidebook, 60f, 0f), (CameraSceneId.InkShop, 0f, 20f) })
        {
            var spot = new GameObject(id.ToString()).AddComponent<CameraSceneSpot>().SetField("sceneId", id);
            spot.transform.position = new Vector3(x, y, 0f);
            // Each spot uses its own object as its entry point.
            spots.Add(spot.SetField("entryPoint", spot.gameObject));
        }
        // The controller is given the spot list and a CameraMover added to the camera object
        // itself.
        new GameObject("CameraSceneController").AddComponent<CameraSceneController>().SetField("spots", spots)
            .SetField("cameraScript", cameraObject.AddComponent<CameraMover>());
        // No click listener is added here; the SceneChangeButton added next carries the target
        // scene.
        Button toCraftRoom = Btn("ToCraftRoom", "To the craft room", canvas, -820, -480, 220, 60, null);
        toCraftRoom.gameObject.AddComponent<SceneChangeButton>().SetField("targetScene", CameraSceneId.CraftRoom);
        Button toSaleRoom = Btn("ToSaleRoom", "To the sale room", canvas, -580, -480, 220, 60, null);
        toSaleRoom.gameObject.AddComponent<SceneChangeButton>().SetField("targetScene", CameraSceneId.SaleRoom);

        // The inventory and its window (children named as InventoryWindowUI looks them up), with
        // the slot and world-item prefabs; the player owns the sample symbol, ink, herbs and a scroll.
        GameObject window = Ui("InventoryWindow", canvas, 640, -60, 560, 640);
        Transform shelf = Ui("Panel", window.transform, 0, 0, 560, 640, typeof(Image)).transform;
        Text("DayText (TMP)", shelf, -180, 290, 150, 40);
        Text("MoneyText", shelf, 0, 290, 150, 40);
        Text("ReputationText", shelf, 180, 290, 150, 40);
        // These two tab buttons get no listener in this setup.
        Btn("Button", "Scrolls", shelf, -120, 230, 200, 50, null);
        Btn("Button (1)", "Resources", shelf, 120, 230, 200, 50, null);
        var contents = new List<RectTransform>();
        // The two areas share one position and size. Each ScrollRect's content is set to the child
        // "Content" made beside it.
        foreach (string area in new[] { "ScrollArea", "ResourcesScrollArea" })
        {
            var scrollRect = Ui(area, shelf, 0, -40, 520, 480, typeof(ScrollRect)).GetComponent<ScrollRect>();
            contents.Add(scrollRect.content = (RectTransform)Ui("Content", scrollRect.transform, 0, 0, 520, 480).transform);
        }
        // Added only after all the children above exist.
        window.AddComponent<InventoryWindowUI>();
        // Dropped scrolls use this template: a 2x2 sprite with a BoxCollider2D and a Rigidbody2D.
        GameObject worldScroll = WorldPrefab("WorldScroll", blank, typeof(WorldScroll2D));
        GameObject scrollSlot = EngineHost.NewPrefab("ScrollSlot", typeof(RectTransform), typeof(Image), typeof(DiscardedObject));
        // The slot's DiscardedObject is given the world scroll template just made.
        scrollSlot.GetComponent<DiscardedObject>().SetField("worldScrollPrefab", worldScroll);
        // Starting stock: the flame symbol, 100 red ink, 2 herbs and one fire flame scroll made by
        // Scroll.CreateSigil. Run prints the scroll count.
        var inventory = new GameObject("Inventory").AddComponent<Inventory>()
            .SetField("inventoryWindows", new List<InventoryWindow> { new InventoryWindow() })
            .SetField("defaultScrollPrefab", scrollSlot)
            .SetField("resourceEntryPrefab",
                EngineHost.NewPrefab("ResourceSlot", typeof(RectTransform), typeof(Image), typeof(InventoryResourceEntryUI)))
            .SetField("defaultWorldResourcePrefab", WorldPrefab("WorldResource", blank, typeof(WorldResource2D)))
            .SetField("sigilSymbols", new List<SigilSymbol> { flame })
            .SetField("inkEntries", new List<InkEntry> { new InkEntry { ink = ink, count = 100 } })
            .SetField("resources", new List<ResourceEntry> { new ResourceEntry { resource = herb, count = 2 } })
            .SetField("scrolls", new List<Scroll> { Scroll.CreateSigil(flame, ElementType.Fire, 1) });

        // Dialogue windows: the option-button prefab, and a runtime with its panel host each for the
        // visitors, the ink shop and the forest.
        GameObject optionPrefab = EngineHost.NewPrefab("OptionButton", typeof(RectTransform), typeof(Image), typeof(Button));
        ((RectTransform)optionPrefab.transform).sizeDelta = new Vector2(420f, 60f);
        // The option script is wired to the prefab's own Image, Label text and Button.
        optionPrefab.AddComponent<DialogueOptionButton>().SetField("icon", optionPrefab.GetComponent<Image>())
            .SetField("text", Text("Label", optionPrefab.transform, 0, 0, 420, 60))
            .SetField("button", optionPrefab.GetComponent<Button>());
        // Three separate runtimes and panels, one each for visitors, the ink shop and the forest.
        // All three panels share one place on the canvas.
        DialogueWindowRuntime customerRuntime = Dialogue("Customer", optionPrefab);
        DialogueWindowRuntime shopRuntime = Dialogue("InkShop", optionPrefab);
        DialogueWindowRuntime forestRuntime = Dialogue("Forest", optionPrefab);

        // Visitors: the dialogue manager, the day label, the visitor's body renderer and the counter.
        var talk = new GameObject("CustomerDialogueManager").AddComponent<CustomerDialogueManager>()
            .SetField("dialogueRuntime", customerRuntime);
        // Placed top-left. Run reads its text, and CustomerManager receives it as timeText.
        dayText = Text("DayText", canvas, -860, 500, 160, 50);
        // Only the body layer gets a renderer; the other layers of CharacterSpritesRender stay
        // null. It sits at y = 1, above the counter at y = -3.
        var body = new GameObject("VisitorBody").AddComponent<SpriteRenderer>();
        body.transform.position = new Vector3(0f, 1f, 0f);
        new GameObject("CustomerManager").AddComponent<CustomerManager>().SetField("visitorGeneration", visitors)
            .SetField("spritesRender", new CharacterSpritesRender().SetField("body", body))
            .SetField("timeText", dayText).SetField("customerDialogueManager", talk);
        // A 4x1.5 trigger box centred at y = -3 spans x from -2 to 2. The ProductArea on it tells
        // the dialogue manager about items placed there.
        var counter = new GameObject("Counter", typeof(BoxCollider2D));
        counter.transform.position = new Vector3(0f, -3f, 0f);
        counter.GetComponent<BoxCollider2D>().size = new Vector2(4f, 1.5f);
        counter.GetComponent<BoxCollider2D>().isTrigger = true;
        counter.AddComponent<ProductArea>().SetField("customerDialogueManager", talk);

        // The workbench: CraftSystemV2 and its window, the host the buttons call, the guidebook on its window.
        craftWindow = Ui("CraftWindow", canvas, 0, 0, 1920, 1080, typeof(Image));
        GameObject workbench = new GameObject("CraftWorkbenchHost");
        var craft = workbench.AddComponent<CraftSystemV2>();
        // The buttons below call this host, which holds the craft module.
        var host = workbench.AddComponent<CraftWorkbenchHost>().SetField("craftModule", craft);
        // One prefab serves as both the symbol button and the colour button.
        GameObject panelButton = EngineHost.NewPrefab("PanelButton", typeof(RectTransform), typeof(Image), typeof(Button));
        // Arguments are evaluated left to right, so the MainShape button already exists when the
        // next argument finds it by name to take its Image.
        craft.SetField("inventory", inventory).SetField("craftWindow", craftWindow)
            .SetField("mainShapeButton", Btn("MainShape", "", craftWindow.transform, 0, 0, 512, 512, host.OpenMainPanel))
            .SetField("mainShapeImage", craftWindow.transform.Find("MainShape").GetComponent<Image>())
            .SetField("mainSymbolPanel", Ui("Symbols", craftWindow.transform, -700, 0, 200, 600))
            .SetField("colorPanel", Ui("Colors", craftWindow.transform, 700, 0, 200, 400))
            .SetField("inkSwitchButtonImage",
                Btn("InkSwitch", "Ink", craftWindow.transform, 700, 300, 100, 100, host.OpenColorPanel).GetComponent<Image>())
            .SetField("craftButtonRoot", Btn("CraftButton", "Craft", craftWindow.transform, 600, -400, 200, 80, host.Craft).gameObject)
            .SetField("exitCraftButton", Btn("ExitButton", "Leave", craftWindow.transform, -800, -450, 200, 80, host.CloseCraftWindow))
            .SetField("panelButtonPrefab", panelButton).SetField("colorButtonPrefab", panelButton);
        GameObject guidebookWindow = Ui("GuidebookWindow", canvas, 0, 0, 1200, 800);
        guidebookWindow.AddComponent<Guidebook>().SetField("GuidebookWindow", guidebookWindow);

        // The ink shop, the forest (AdventureManager with its EventManager), and the notifications.
        var shop = new GameObject("ShopController").AddComponent<ShopController>().SetField("dialogueRuntime", shopRuntime)
            .SetField("openingDialogue", Line("Inks, fresh inks!", bye)).SetField("openDialogueOnEnable", false);
        // The EventManager is created inline on its own object.
        var adventure = new GameObject("AdventureManager").AddComponent<AdventureManager>()
            .SetField("eventManager", new GameObject("EventManager").AddComponent<EventManager>())
            .SetField("dialogueRuntime", forestRuntime);
        level.SetField("adventureManager", adventure);
        // The forest button calls AdventureManager.OpenDialogue directly, with no
        // SceneChangeButton.
        Btn("ForestEntry", "To the forest", canvas, -340, -480, 220, 60, adventure.OpenDialogue);
        // Notification card template. Run finds its children by the names Title and Amount, so
        // those names must stay.
        GameObject notice = EngineHost.NewPrefab("Notification", typeof(RectTransform), typeof(CanvasGroup));
        // raycastTarget false keeps these texts from catching pointer clicks.
        Text("Title", notice.transform, -60, 0, 260, 60).raycastTarget = false;
        Text("Amount", notice.transform, 140, 0, 120, 60).raycastTarget = false;
        // Run treats each child of this object as a shown notification card.
        notices = Ui("Notifications", canvas, -700, 200, 400, 300).transform;
        notices.gameObject.AddComponent<AcquisitionNotificationCanvas>()
            .SetField("panelPrefab", notice.AddComponent<AcquisitionNotificationPanel>());

        // The world: the bed and the workbench in the craft room, the shop door in the sale room.
        GameObject bed = Clickable("Bed", 17f, -2f, blank);
        bed.AddComponent<NextDayInteraction>();
        GameObject bench = Clickable("Workbench", 23f, -2f, blank);
        bench.AddComponent<CraftInteraction>();
        GameObject door = Clickable("ShopDoor", -6f, -3f, blank);
        door.AddComponent<ShopOpenerInteraction>().SetField("sceneId", CameraSceneId.InkShop).SetField("shopController", shop);
        // The door carries ShopExitDayGate alongside its opener.
        door.AddComponent<ShopExitDayGate>();

        // Loaded only after every object above exists.
        EngineHost.LoadScene();
        // One second at 1/60 s per step is about 60 frames.
        Run(1f);

        EngineHost.Quit();
        // Recursive delete of this run's save folder.
        Directory.Delete(saves, true);
        return EngineHost.Exceptions.Count == 0 ? 0 : 1;
    }

    /// <summary>Runs frames for the given seconds, printing the player's view whenever it changes.</summary>
    static void Run(float seconds)
    {
        // Float steps of 1/60 accumulate rounding error, so the frame count is about 60 rather
        // than exact.
        for (float t = 0f; t < seconds; t += 1f / 60f)
        {
            EngineHost.Frame();
            // Rebuilt every frame from the live objects; a change in any part reprints the whole
            // view.
            var view = new StringBuilder($"Day {dayText.text} | {CameraSceneController.Instance.ActiveScene}"
                + $" | money {CurrencyManager.Instance.Money} | reputation {CurrencyManager.Instance.GlobalReputation}"
                + $" | scrolls {Inventory.Instance.Scrolls.Count}");
            if (sleepPanel.activeSelf) view.Append("\n  (sleeping)");
            if (blockedPanel.activeSelf) view.Append("\n  " + blockedText.text);
            if (craftWindow.activeSelf) view.Append("\n  (craft window open)");
            foreach (var d in dialogues)
            {
                // activeInHierarchy also skips a panel whose parent is inactive.
                if (!d.panel.activeInHierarchy) continue;
                view.Append($"\n  {d.who.text}: \"{d.line.text}\"");
                // Options are read as the container's children in sibling order. The flag true
                // lets an inactive label still be found, and a non-interactable button is marked
                // dimmed.
                foreach (Transform option in d.options)
                    view.Append($"\n    [{option.GetComponentInChildren<TMP_Text>(true).text}]"
                        + (option.GetComponent<Button>().interactable ? "" : " (dimmed)"));
            }
            // The assignment inside the interpolation updates shown only when the line is printed.
            if (view.ToString() != shown)
                Console.WriteLine($"[{Time.time:0.00}s] {shown = view.ToString()}");
            // Each card is printed with its title and amount as it first appears.
            foreach (Transform card in notices)
                if (noticed.Add(card))
                    Console.WriteLine($"  notice: {card.Find("Title").GetComponent<TMP_Text>().text}"
                        + $" {card.Find("Amount").GetComponent<TMP_Text>().text}");
        }
    }

    /// <summary>
    /// An in-memory asset instance; nothing is saved to disk.
    /// </summary>
    static T Asset<T>() where T : ScriptableObject => ScriptableObject.CreateInstance<T>();

    /// <summary>
    /// SetField returns the object, so calls chain. A null next frame ends the dialogue, as Goodbye
    /// does.
    /// </summary>
    static DialogueButton Option(string text, Frame next) =>
        Asset<DialogueButton>().SetField("text", text).SetField("nextFrame", next);

    /// <summary>
    /// The options are copied into a new list; with no options the list is empty.
    /// </summary>
    static DialogueFrame Line(string text, params DialogueButton[] options) =>
        Asset<DialogueFrame>().SetField("text", text).SetField("dialogueButtons", new List<DialogueButton>(options));

    /// <summary>A UI object under the parent (parented first, so prefab children belong to the prefab).</summary>
    static GameObject Ui(string name, Transform parent, float x, float y, float w, float h, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        // With worldPositionStays false, the position and size set below are taken as local values
        // relative to the parent.
        rect.SetParent(parent, false);
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(w, h);
        // Components are added after parenting.
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    static TMP_Text Text(string name, Transform parent, float x, float y, float w, float h) =>
        Ui(name, parent, x, y, w, h, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();

    /// <summary>
    /// Wraps a button with a full-size "Label" text. A null onClick adds no listener, which leaves
    /// the click to another component.
    /// </summary>
    static Button Btn(string name, string label, Transform parent, float x, float y, float w, float h, UnityAction onClick)
    {
        var button = Ui(name, parent, x, y, w, h, typeof(Image), typeof(Button)).GetComponent<Button>();
        Text("Label", button.transform, 0, 0, w, h).text = label;
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>A dialogue panel (name, line, options) with its host and runtime.</summary>
    static DialogueWindowRuntime Dialogue(string name, GameObject optionPrefab)
    {
        // Every dialogue panel uses the same place: centred at y = 280, 1100x420.
        GameObject panel = Ui(name + "Panel", canvas, 0, 280, 1100, 420, typeof(Image));
        TMP_Text who = Text("Name", panel.transform, -380, 180, 300, 40), line = Text("Line", panel.transform, 0, 110, 1000, 100);
        panel.AddComponent<DialoguePanelUI>().SetField("text", line).SetField("nameText", who);
        Transform options = Ui("Options", panel.transform, 0, -70, 900, 240).transform;
        // Recorded so Run can print this panel.
        dialogues.Add((panel, who, line, options));
        // The host lives on its own object and holds the panel, its option container and the
        // option prefab.
        var host = new GameObject(name + "PanelHost").AddComponent<DialoguePanelHost>().SetField("panelRoot", panel)
            .SetField("optionsContainer", options).SetField("optionButtonPrefab", optionPrefab);
        // The runtime shows its frames through this host by default.
        return new GameObject(name + "Dialogue").AddComponent<DialogueWindowRuntime>().SetField("defaultHost", host);
    }

    /// <summary>
    /// In Main, the item type passed here is WorldScroll2D or WorldResource2D.
    /// </summary>
    static GameObject WorldPrefab(string name, Sprite sprite, Type item)
    {
        GameObject prefab = EngineHost.NewPrefab(name, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), item);
        prefab.GetComponent<SpriteRenderer>().sprite = sprite;
        return prefab;
    }

    /// <summary>
    /// A clickable world object whose 2x2 collider matches the 2-unit sprite.
    /// </summary>
    static GameObject Clickable(string name, float x, float y, Sprite sprite)
    {
        var go = new GameObject(name, typeof(SpriteRenderer), typeof(BoxCollider2D));
        go.transform.position = new Vector3(x, y, 0f);
        go.GetComponent<SpriteRenderer>().sprite = sprite;
        go.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        go.AddComponent<Clickable2D>();
        return go;
    }
}

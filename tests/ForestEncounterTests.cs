/*
 * Plays one forest encounter three ways. The story event's option triggers the encounter, which
 * hides the dialogue panel and opens the encounter panel with the inventory's single scroll as a
 * draggable slot. Dragging a scroll whose sigil meets the requirement onto the drop zone leads to
 * the success event, a scroll with another sigil leads to the failure event, and the escape button
 * leads to the escape event. After each, the encounter panel closes and the dialogue panel shows
 * that event's line. The scene is built by hand: level, customers with no visitors, events, one
 * camera room, scroll prefabs, inventory, dialogue window and encounter panel.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneKit;

/// <summary>A forest encounter won, lost or fled through its panel and inventory.</summary>
public class ForestEncounterTests
{
    /// <summary>
    /// Screen points of the drop zone and escape button. The panel's children sit at these points
    /// minus (960, 540).
    /// </summary>
    static readonly Vector2 DropZone = new Vector2(1500f, 540f), EscapeButton = new Vector2(1500f, 100f);

    /// <summary>
    /// Unlike the exploration tests' helper, every event here needs its line passed in.
    /// </summary>
    static GameEvent Event(string name, DialogueFrame line) => Asset<GameEvent>(name).SetField("dialogueFrame", line);

    [Theory]
    [InlineData("fire", "The wolf lets you pass.")]
    [InlineData("water", "The wolf bites you.")]
    [InlineData("escape", "You run back to the path.")]
    public void TheRightScrollWinsAWrongOneFailsAndEscapeFlees(string play, string shown)
    {
        EngineHost.Reset();
        var fire = Asset<SigilSymbol>("Fire").SetField("sigilId", "fire");
        var water = Asset<SigilSymbol>("Water").SetField("sigilId", "water");
        // A scroll with the fire sigil wins this encounter, and each outcome opens its own event.
        var encounter = Asset<AdventureEncounter>("Wolf")
            .SetField("successRequirements", new[] { Asset<ScrollRequirement>("Fire").SetField("sigilSymbol", fire) })
            .SetField("onSuccessEvent", Event("Tamed", Line("The wolf lets you pass.", Option("Go on"))))
            .SetField("onFailureEvent", Event("Bitten", Line("The wolf bites you.", Option("Ouch"))))
            .SetField("onEscapeEvent", Event("Fled", Line("You run back to the path.", Option("Phew"))));
        var wolf = Event("Wolf", Line("A wolf blocks the path.", Option("Face it",
            Asset<AdventureEncounterTriggerFrame>("Trigger").SetField("encounter", encounter))));
        // No random picks and one story chain with the default day 0, so the wolf is the only
        // event.
        var config = Asset<AdventureEventGenerationConfig>("Generation").SetField("baseRandomEventsPerDay", 0)
            .SetField("randomEventSet", Asset<RandomEventSet>("Pool").SetField("chains", new List<EventChain>()))
            .SetField("scheduledStoryEventChains", new List<ScheduledStoryEventChainEntry>
                { new ScheduledStoryEventChainEntry { Chain = Asset<EventChain>("Wolf").SetField("entryEvent", wolf) } });

        new GameObject("EventSystem", typeof(EventSystem));
        var level = new GameObject("Level").AddComponent<LevelController>().SetField("sleepPanel", new GameObject("Sleep"));
        level.PhysicalObjects = new List<GameObject>();
        new GameObject("Customers").AddComponent<CustomerManager>().SetField("spritesRender", new CharacterSpritesRender())
            .SetField("visitorGeneration", Asset<ShopVisitorGenerationConfig>("Visitors").SetField("baseRandomVisitors", 0)
                .SetField("extraVisitorsPerReputationBracket", 0));
        var events = new GameObject("Events").AddComponent<EventManager>().SetField("generationConfig", config);
        Rooms(0f, CameraSceneId.ForestInside);

        // The scroll slot drags out a world scroll; the encounter's inventory window is a prefab.
        GameObject worldScroll = EngineHost.NewPrefab("WorldScroll", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(WorldScroll2D));
        GameObject slot = EngineHost.NewPrefab("ScrollSlot", typeof(RectTransform), typeof(Image), typeof(DiscardedObject));
        // Dragging a slot creates a world scroll from this prefab.
        slot.GetComponent<DiscardedObject>().SetField("worldScrollPrefab", worldScroll);
        GameObject windowPrefab = EngineHost.NewPrefab("EncounterInventory", typeof(RectTransform), typeof(InventoryWindowUI));
        // The window prefab holds a Panel with a ScrollArea, whose ScrollRect content is set on
        // the next line.
        RectTransform area = Ui("ScrollArea", Ui("Panel", windowPrefab.transform, Vector2.zero, new Vector2(600f, 800f)),
            Vector2.zero, new Vector2(600f, 800f), typeof(ScrollRect));
        area.GetComponent<ScrollRect>().content = Ui("Content", area, Vector2.zero, new Vector2(600f, 800f));
        // One empty inventory window; added scrolls use the slot prefab.
        var inventory = new GameObject("Inventory").AddComponent<Inventory>()
            .SetField("inventoryWindows", new List<InventoryWindow> { new InventoryWindow() }).SetField("defaultScrollPrefab", slot);

        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        DialogueWindowRuntime runtime = DialogueWindow(canvas, out GameObject panel, out TMP_Text line, out RectTransform options);

        // The encounter panel (left active in the scene; the manager hides it): its inventory on the left, drop zone and escape on the right.
        RectTransform encounterPanel = Ui("EncounterPanel", canvas, Vector2.zero, new Vector2(1920f, 1080f));
        RectTransform inventoryRoot = Ui("Inventory", encounterPanel, new Vector2(-500f, 0f), new Vector2(600f, 800f));
        Ui("DropZone", encounterPanel, DropZone - new Vector2(960f, 540f), new Vector2(400f, 400f), typeof(AdventureEncounterDropZone));
        Button escape = Ui("Escape", encounterPanel, EscapeButton - new Vector2(960f, 540f), new Vector2(200f, 80f), typeof(Image), typeof(Button)).GetComponent<Button>();
        var adventure = new GameObject("Adventure").AddComponent<AdventureManager>()
            .SetField("eventManager", events).SetField("dialogueRuntime", runtime).SetField("eventPanelRoot", new GameObject("EventPanel"))
            .SetField("encounterPanelRoot", encounterPanel.gameObject).SetField("encounterInventoryRoot", inventoryRoot.gameObject)
            .SetField("escapeButton", escape).SetField("adventureInventoryWindowPrefab", windowPrefab);
        // The level is linked once the adventure manager exists.
        level.SetField("adventureManager", adventure);

        EngineHost.LoadScene();
        EngineHost.Frame();
        // Both scrolls carry the fire element and differ only in sigil, so the outcome depends on
        // the sigil alone.
        inventory.AddScroll(Scroll.CreateSigil(play == "water" ? water : fire, ElementType.Fire, 1));
        adventure.OpenDialogue();
        Assert.Equal("A wolf blocks the path.", line.text);
        // The first option is "Face it", whose frame triggers the encounter.
        Assert.True(EngineHost.ClickUI(Center(options.GetChild(0))));
        EngineHost.Frame();

        Assert.False(panel.activeSelf);
        Assert.True(encounterPanel.gameObject.activeSelf);
        // Exactly one slot, for the one scroll, sits under the encounter's inventory root.
        DiscardedObject scrollSlot = Assert.Single(inventoryRoot.GetComponentsInChildren<DiscardedObject>());
        if (play == "escape")
            Assert.True(EngineHost.ClickUI(EscapeButton));
        else
        {
            // The drag presses on the slot, moves to the drop zone and releases, with frames
            // between so that each input step is handled before the next.
            EngineHost.MoveMouse(Center(scrollSlot.transform));
            EngineHost.PressMouse();
            EngineHost.Frame();
            EngineHost.MoveMouse(DropZone);
            EngineHost.Frame();
            EngineHost.ReleaseMouse();
            EngineHost.Frames(2);
            // Either way the scroll is spent: it is gone from the inventory and leaves no world
            // scroll behind.
            Assert.Empty(inventory.Scrolls);
            Assert.Null(Object.FindFirstObjectByType<WorldScroll2D>());
        }

        Assert.False(encounterPanel.gameObject.activeSelf);
        Assert.True(panel.activeSelf);
        Assert.Equal(shown, line.text);
        Assert.Empty(EngineHost.Exceptions);
    }
}

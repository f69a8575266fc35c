/*
 * Builds a small inventory UI scene by hand, fills the inventory with two scrolls and a stack of
 * herbs, then drives the mouse through EngineHost and checks what the window shows. BuildScene
 * must run first in each test. It starts a fresh host, builds the hierarchy and slot prefabs, and
 * stores the text and content references that the assertions read. AddItems then adds the items
 * and runs a frame so the shelves can rebuild. The first test covers the header, shelf contents,
 * the hover tooltip, tab switching and a covering panel. The second presses a resource slot, drags
 * it out into the world and drops it back over the window.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneKit;

/// <summary>The inventory window's shelves, tabs and tooltips, and dragging slots out.</summary>
public class InventoryWindowTests
{
    /// <summary>
    /// This is PanelPoint moved by the 350, 250 anchored position that both "Button" and "Button
    /// (1)" get, so a click here lands on the stacked tab buttons.
    /// </summary>
    private static readonly Vector2 TabButtonPoint = new Vector2(1310f, 790f);
    /// <summary>
    /// The centre of the 800×600 panel, which sits at the canvas centre; releasing a drag here puts
    /// the pointer over the inventory window.
    /// </summary>
    private static readonly Vector2 PanelPoint = new Vector2(960f, 540f);

    /// <summary>
    /// Set by BuildScene and read by the assertions, so a test must call BuildScene before touching
    /// any of these.
    /// </summary>
    private GameObject scrollArea, resourcesArea;
    private RectTransform scrollContent, resourcesContent;
    private TMP_Text dayText, moneyText;
    private Resource herb;

    /// <summary>
    /// Parents with worldPositionStays false so the new RectTransform keeps its local defaults
    /// under the parent, then adds the listed components in order.
    /// </summary>
    private static GameObject Ui(string name, Transform parent, params System.Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        foreach (System.Type type in components)
            go.AddComponent(type);
        return go;
    }

    /// <summary>
    /// Returns the RectTransform so a call can wrap Ui directly and the result can still be used.
    /// </summary>
    private static RectTransform Rect(GameObject go, Vector2 size, Vector2 position)
    {
        var rt = (RectTransform)go.transform;
        rt.sizeDelta = size;
        rt.anchoredPosition = position;
        return rt;
    }

    /// <summary>
    /// Each slot prefab has a "Panel" child holding "Title" and "Description" texts; the tests find
    /// the tooltip and its title by these names.
    /// </summary>
    private static GameObject SlotPrefab(string name, params System.Type[] components)
    {
        GameObject prefab = EngineHost.NewPrefab(name, typeof(RectTransform), typeof(Image));
        foreach (System.Type type in components)
            prefab.AddComponent(type);
        GameObject panel = Ui("Panel", prefab.transform, typeof(Image));
        Ui("Title", panel.transform, typeof(TextMeshProUGUI));
        Ui("Description", panel.transform, typeof(TextMeshProUGUI));
        return prefab;
    }

    /// <summary>
    /// Camera, EventSystem, LevelController, CurrencyManager, an overlay canvas with the window as
    /// InventoryWindowUI looks it up, the slot prefabs and the Inventory, then the scene load.
    /// </summary>
    private void BuildScene()
    {
        // Every object below is created after Reset, and LoadScene comes only after the whole
        // scene is in place.
        EngineHost.Reset();
        new GameObject("Main Camera", typeof(Camera)).transform.position = new Vector3(0f, 0f, -10f);
        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("Level").AddComponent<LevelController>()
            .SetField("sleepPanel", new GameObject("SleepPanel"))
            .PhysicalObjects = new List<GameObject>();
        // The header is expected to show this 42 as its money text.
        new GameObject("Currency").AddComponent<CurrencyManager>().SetField("money", 42);

        // No render mode is set, so the canvas stays in its default screen-space overlay mode and
        // world corners of its children are screen pixels.
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        // The names and nesting here follow what the summary says InventoryWindowUI looks up, so
        // renaming a child breaks the window.
        GameObject window = Ui("InventoryWindow", canvas.transform);
        Rect(window, new Vector2(800f, 600f), Vector2.zero);
        GameObject panel = Ui("Panel", window.transform, typeof(Image));
        Rect(panel, new Vector2(800f, 600f), Vector2.zero);
        dayText = Ui("DayText (TMP)", panel.transform, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        moneyText = Ui("MoneyText", panel.transform, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        Ui("ReputationText", panel.transform, typeof(TextMeshProUGUI));
        // Both buttons share the same 100×100 rectangle, so TabButtonPoint falls on them together.
        Rect(Ui("Button", panel.transform, typeof(Image), typeof(Button)), new Vector2(100f, 100f), new Vector2(350f, 250f));
        Rect(Ui("Button (1)", panel.transform, typeof(Image), typeof(Button)), new Vector2(100f, 100f), new Vector2(350f, 250f));
        scrollArea = Ui("ScrollArea", panel.transform, typeof(ScrollRect));
        resourcesArea = Ui("ResourcesScrollArea", panel.transform, typeof(ScrollRect));
        // The two shelves are the same 700×400 rectangle at the panel centre and overlap; the
        // tests expect only one of them to be active at a time.
        foreach (GameObject area in new[] { scrollArea, resourcesArea })
        {
            Rect(area, new Vector2(700f, 400f), Vector2.zero);
            // The content still carries a grid layout group from the scene.
            area.GetComponent<ScrollRect>().content = (RectTransform)Ui("Content", area.transform, typeof(GridLayoutGroup)).transform;
        }
        scrollContent = scrollArea.GetComponent<ScrollRect>().content;
        resourcesContent = resourcesArea.GetComponent<ScrollRect>().content;
        // Added only once every child it is meant to find already exists.
        window.AddComponent<InventoryWindowUI>();

        // Scroll slots carry DiscardedObject and resource slots carry InventoryResourceEntryUI;
        // the tests tell the shelves apart by these components.
        GameObject scrollSlot = SlotPrefab("ScrollSlot", typeof(DiscardedObject));
        GameObject resourceSlot = SlotPrefab("ResourceSlot", typeof(InventoryResourceEntryUI));
        // The resource slot's "Count" text is wired into countText, and the tests read the stack
        // size from this same child.
        TMP_Text count = Ui("Count", resourceSlot.transform, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        resourceSlot.GetComponent<InventoryResourceEntryUI>().SetField("countText", count);
        // Carries the components a resource dragged out of the window is expected to have in the
        // world.
        GameObject worldResource = EngineHost.NewPrefab("WorldResource", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(WorldResource2D));

        // A single InventoryWindow entry together with the three prefabs the inventory
        // instantiates.
        new GameObject("Inventory").AddComponent<Inventory>()
            .SetField("inventoryWindows", new List<InventoryWindow> { new InventoryWindow() })
            .SetField("resourceEntryPrefab", resourceSlot)
            .SetField("defaultScrollPrefab", scrollSlot)
            .SetField("defaultWorldResourcePrefab", worldResource);

        herb = ScriptableObject.CreateInstance<Resource>()
            .SetField("resourceName", "Herb")
            .SetField("hoverDescription", "Grows in the forest.");
        // One frame after the load lets the window build itself before a test adds items.
        EngineHost.LoadScene();
        EngineHost.Frame();
    }

    private static Scroll NewScroll(string id, int stars)
    {
        // The id is used both as the sigil id and as its name symbol.
        var symbol = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sigilId", id).SetField("NameSymbol", id);
        return Scroll.CreateSigil(symbol, ElementType.Fire, stars);
    }

    /// <summary>
    /// The second scroll ("wave", 1 star) is handed back so a test can compare the tooltip title
    /// with its display title; the trailing frame lets the shelves refresh.
    /// </summary>
    private void AddItems(out Scroll second)
    {
        second = NewScroll("wave", 1);
        Inventory.Instance.AddScroll(NewScroll("flame", 2));
        Inventory.Instance.AddScroll(second);
        Inventory.Instance.AddResource(herb, 3);
        EngineHost.Frame();
    }

    [Fact]
    public void ShelvesTabsHeaderAndTooltipFollowTheInventory()
    {
        BuildScene();
        AddItems(out Scroll second);

        // The day reads 1 even though no day controller was added to this scene.
        Assert.Equal("1", dayText.text);
        Assert.Equal("42", moneyText.text);
        // includeInactive is true so slots count even when a shelf is hidden.
        DiscardedObject[] scrollSlots = scrollContent.GetComponentsInChildren<DiscardedObject>(true);
        Assert.Equal(2, scrollSlots.Length);
        InventoryResourceEntryUI[] resourceSlots = resourcesContent.GetComponentsInChildren<InventoryResourceEntryUI>(true);
        Assert.Single(resourceSlots);
        // Three herbs were added in one call, so one slot shows "3" rather than three slots.
        Assert.Equal("3", resourceSlots[0].transform.Find("Count").GetComponent<TMP_Text>().text);

        // The tooltip is the slot prefab's "Panel" child, hidden until hovered.
        Transform tooltip = scrollSlots[1].transform.Find("Panel");
        Assert.False(tooltip.gameObject.activeSelf);
        // Center takes the midpoint of the slot's world corners, which on this overlay canvas is a
        // screen point.
        EngineHost.MoveMouse(Center(scrollSlots[1]));
        EngineHost.Frame();
        Assert.True(tooltip.gameObject.activeSelf);
        Assert.Equal(second.GetDisplayTitle(), tooltip.Find("Title").GetComponent<TMP_Text>().text);

        Assert.True(scrollArea.activeSelf);
        // ClickUI reports whether the click hit a UI element; switching to the resources tab must
        // also hide an open tooltip.
        Assert.True(EngineHost.ClickUI(TabButtonPoint));
        Assert.False(scrollArea.activeSelf);
        Assert.True(resourcesArea.activeSelf);
        Assert.False(tooltip.gameObject.activeSelf);
        // A second click on the same point switches back to the scroll shelf.
        EngineHost.ClickUI(TabButtonPoint);
        Assert.True(scrollArea.activeSelf);

        // A panel drawn over the window covers the slot, which then shows no tooltip.
        Rect(Ui("Cover", scrollArea.transform.root, typeof(Image)), new Vector2(800f, 600f), Vector2.zero);
        EngineHost.MoveMouse(Center(scrollSlots[1]));
        EngineHost.Frame();
        Assert.False(tooltip.gameObject.activeSelf);
        // No exception may have been logged during the whole test.
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void PressedResourceSlotFollowsThePointerAndReturnsOverTheInventory()
    {
        BuildScene();
        AddItems(out _);
        // The 64×32 icon gives the dragged resource a sprite shape to build its collider from.
        var moss = ScriptableObject.CreateInstance<Resource>().SetField("resourceName", "Moss")
            .SetField("icon", Sprite.Create(new Texture2D(64, 32), new Rect(0, 0, 64, 32), new Vector2(0.5f, 0.5f)));
        Inventory.Instance.AddResource(moss, 3);
        // Items end up as herb, moss, root, so index 1 below is the moss slot.
        Inventory.Instance.AddResource(ScriptableObject.CreateInstance<Resource>().SetField("resourceName", "Root"), 1);
        EngineHost.ClickUI(TabButtonPoint);
        EngineHost.Frame();
        InventoryResourceEntryUI slot = resourcesContent.GetComponentsInChildren<InventoryResourceEntryUI>(true)[1];

        // Press over the slot, run a frame, then move away and run another, so the drag starts
        // before the pointer leaves the slot.
        EngineHost.MoveMouse(Center(slot));
        EngineHost.PressMouse();
        EngineHost.Frame();
        EngineHost.MoveMouse(new Vector2(200f, 300f));
        EngineHost.Frame();

        WorldResource2D held = Object.FindFirstObjectByType<WorldResource2D>();
        Assert.NotNull(held);
        Assert.Same(moss, held.ResourceData);
        Assert.NotNull(held.GetComponent<PolygonCollider2D>()); // shaped from the icon
        // The camera sits at z -10, so a screen point taken 10 units deep lands on the world plane
        // z 0.
        Assert.Equal(Camera.main.ScreenToWorldPoint(new Vector3(200f, 300f, 10f)), held.transform.position);
        // Taking one moss out lowers the stack from 3 to 2 while it is held, and the slot text
        // follows.
        Assert.Equal(2, Inventory.Instance.GetResourceCount(moss));
        Assert.Equal("2", resourcesContent.GetComponentsInChildren<InventoryResourceEntryUI>(true)[1].transform.Find("Count").GetComponent<TMP_Text>().text);

        // Releasing over the window puts the moss back (2 becomes 3), removes the world object and
        // clears the held-item state.
        EngineHost.MoveMouse(PanelPoint);
        EngineHost.ReleaseMouse();
        EngineHost.Frame();
        Assert.Equal(3, Inventory.Instance.GetResourceCount(moss));
        Assert.Null(Object.FindFirstObjectByType<WorldResource2D>());
        Assert.False(PlayerHeldItemTracker.IsHoldingItem);
        Assert.Empty(EngineHost.Exceptions);
    }
}

/*
 * Builds a shop scene with one scheduled visitor and a craft window, then checks that the craft
 * window's request button reports what that visitor is saying right now. The visitor's dialogue is
 * moved forward in the sale room by clicking its first option. The level then switches the camera
 * to the craft scene, and a click at the button's screen point opens the request panel with the
 * current line and the visitor's name. After the visitor says goodbye and leaves, the same click
 * fills the panel with the no-visitor message and an empty name.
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

/// <summary>The craft window's request button tells the current visitor's line.</summary>
public class CraftCustomerRequestTests
{
    /// <summary>
    /// Screen point used to click the request button. The button is placed at this point minus half
    /// the 1920x1080 window, which is (850, 430) from the window's centre, so change both together.
    /// </summary>
    static readonly Vector2 RequestButton = new Vector2(1810f, 970f);

    /// <summary>
    /// Clicks the centre of the first option under the container and fails the test if the click
    /// hits no UI. The following frame lets the dialogue react before anything is asserted.
    /// </summary>
    static void ClickOption(Transform options)
    {
        Assert.True(EngineHost.ClickUI(Center(options.GetChild(0))));
        EngineHost.Frame();
    }

    [Fact]
    public void RequestButtonShowsTheVisitorsCurrentLineAndNameThenNoVisitor()
    {
        EngineHost.Reset();
        // Each run gets a path no earlier run used: a new GUID in its 32-digit form under the
        // system temp folder.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH",
            Path.Combine(Path.GetTempPath(), "CraftCustomerRequestTests", Guid.NewGuid().ToString("N")));
        // Anna's chain is "Hello!", then option "Go on", then "A fire scroll, please.", then
        // option "Bye". Bye has a null next frame, and clicking it ends the visit.
        var anna = ScriptableObject.CreateInstance<StoryCustomer>().SetField("customerName", "Anna")
            .SetField("dialogueFrame", Line("Hello!", Option("Go on", Line("A fire scroll, please.", Option("Bye", null)))));
        // Anna is the only scheduled visitor, and day index 0 is listed as quest-only.
        var config = ScriptableObject.CreateInstance<ShopVisitorGenerationConfig>()
            .SetField("scheduledStoryCustomers", new List<ScheduledStoryCustomerEntry> { new ScheduledStoryCustomerEntry { Customer = anna } })
            .SetField("questOnlyDayIndices", new List<int> { 0 });

        new GameObject("EventSystem", typeof(EventSystem));
        // The level gets a sleep panel and an empty physical-objects list instead of null, and it
        // is created before Rooms, the same order Shop.Build uses.
        new GameObject("Level").AddComponent<LevelController>().SetField("sleepPanel", new GameObject("Sleep"))
            .PhysicalObjects = new List<GameObject>();
        Rooms(0f, CameraSceneId.SaleRoom, CameraSceneId.CraftRoom, CameraSceneId.Craft, CameraSceneId.Guidebook);
        new GameObject("Guidebook").AddComponent<Guidebook>().SetField("entries", new List<EntryDefinition>())
            .SetField("GuidebookWindow", new GameObject("GuidebookWindow"));
        var inventory = new GameObject("Inventory").AddComponent<Inventory>().SetField("inventoryWindows", new List<InventoryWindow>());

        // The visitor's dialogue panel in the sale room.
        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        // DialogueWindow hands back the runtime plus the panel, the text that shows the spoken
        // line and the container that holds the option buttons.
        DialogueWindowRuntime runtime = DialogueWindow(canvas, out GameObject panel, out TMP_Text line, out RectTransform options);
        var dialogue = new GameObject("Customer Dialogue").AddComponent<CustomerDialogueManager>().SetField("dialogueRuntime", runtime);
        new GameObject("Customers").AddComponent<CustomerManager>().SetField("visitorGeneration", config)
            .SetField("spritesRender", new CharacterSpritesRender()).SetField("customerDialogueManager", dialogue);

        // The craft window with the request button and the request panel.
        RectTransform window = Ui("CraftWindow", canvas, Vector2.zero, new Vector2(1920f, 1080f));
        // The button needs both Image and Button: Image so a click can hit it, Button so the click
        // runs onClick.
        RectTransform button = Ui("RequestButton", window, RequestButton - new Vector2(960f, 540f), new Vector2(100f, 100f), typeof(Image), typeof(Button));
        RectTransform request = Ui("RequestPanel", window, new Vector2(0f, 300f), new Vector2(800f, 200f), typeof(Image));
        TMP_Text requestText = Ui("Text", request, Vector2.zero, new Vector2(700f, 100f), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        TMP_Text nameText = Ui("Name", request, new Vector2(0f, 80f), new Vector2(700f, 40f), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        // The request panel writes the visitor's line into requestText and the name into
        // customerNameText.
        var requestPanel = request.gameObject.AddComponent<CraftCustomerRequestPanel>()
            .SetField("requestText", requestText).SetField("customerNameText", nameText);
        // The craft system is wired to the inventory, the window it shows, the request button and
        // the panel that button opens.
        var craft = new GameObject("Craft").AddComponent<CraftSystemV2>().SetField("inventory", inventory)
            .SetField("craftWindow", window.gameObject).SetField("customerRequestButton", button.GetComponent<Button>())
            .SetField("customerRequestPanel", requestPanel);
        craft.gameObject.AddComponent<CraftWorkbenchHost>();

        // One frame after loading is enough for Anna to arrive and say her first line.
        EngineHost.LoadScene();
        EngineHost.Frame();
        Assert.Equal("Hello!", line.text);
        ClickOption(options);
        Assert.Equal("A fire scroll, please.", line.text);

        // StartCraft moves the camera to the Craft scene. The request panel stays hidden until the
        // button is clicked.
        LevelController.Instance.StartCraft();
        Assert.Equal(CameraSceneId.Craft, CameraSceneController.Instance.ActiveScene);
        Assert.False(requestPanel.IsVisible);
        // The panel shows Anna's second line, not her first, so it reads the dialogue's current
        // frame at the moment of the click.
        Assert.True(EngineHost.ClickUI(RequestButton));
        Assert.True(requestPanel.IsVisible);
        Assert.Equal("A fire scroll, please.", requestText.text);
        Assert.Equal("Anna", nameText.text);

        // Back at the counter the visitor says goodbye and leaves; the request then tells no one is there.
        Assert.True(LevelController.Instance.TryLeaveWorkbench());
        // After leaving the workbench, the camera is put straight into the sale room, where the
        // option buttons are clicked.
        CameraSceneController.Instance.TeleportCameraToScene(CameraSceneId.SaleRoom);
        // Clicking "Bye" follows its null next frame, which ends the dialogue.
        ClickOption(options);
        // The customer is not cleared on the click's own frame, so three more frames run before
        // the check.
        EngineHost.Frames(3);
        Assert.Null(CustomerManager.Instance.CurrentCustomer);
        // With nobody at the counter, the panel shows the no-visitor message and clears the name
        // to an empty string, not null.
        LevelController.Instance.StartCraft();
        Assert.True(EngineHost.ClickUI(RequestButton));
        Assert.Equal("Сейчас нет покупателя.", requestText.text);
        Assert.Equal(string.Empty, nameText.text);
        Assert.Empty(EngineHost.Exceptions);
    }
}

/*
 * Drives the shop's customer dialogue through a nested Shop builder. Visitors are scheduled story
 * customers, options are clicked at their centres through the UI, and scrolls are dragged onto a
 * counter trigger with simulated mouse input. The tests cover dimmed options, sell and refuse
 * frames with their money and reputation changes, the visitor queue across days and the bed, and
 * the end-of-game frame. The requirement and sale-economy helpers are also called directly.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneKit;

public class CustomerDialogueTests
{
    [Fact]
    public void ClickingOptionsWalksTheDialogueAndDimmedOptionsDoNothing()
    {
        EngineHost.Reset();
        var shop = new Shop();
        // "Take a gift" passes through the tutorial frame, then the reward frame, which pays 7 and
        // continues to "Thank you!".
        var reward = ScriptableObject.CreateInstance<RewardFrame>()
            .SetField("money", 7)
            .SetField("nextFrameAfterReward", Line("Thank you!", Option("Bye", null)));
        var tutorial = ScriptableObject.CreateInstance<TutorialFrame>().SetField("nextFrameAfterTutorial", reward);
        // The locked option requires at least 1000 money, far more than the new shop holds, so it
        // is dimmed.
        var rich = ScriptableObject.CreateInstance<CurrencyRequirement>().SetField("minMoney", 1000);
        var locked = Option("Rich talk", Line("Never shown"))
            .SetField("requiresCurrency", true).SetField("currencyRequirements", new[] { rich });
        shop.Build(Shop.Visitor("Anna", Line("Hello!", locked, Option("Take a gift", tutorial))));

        Assert.Equal("Hello!", shop.LineText.text);
        Assert.Equal("Anna", shop.NameText.text);
        Assert.False(shop.Options()[0].GetComponent<Button>().interactable);

        // The stub Button returns early when it is not interactable, so clicking the dimmed option
        // leaves the line on "Hello!".
        shop.Click(shop.Options()[0]);
        Assert.Equal("Hello!", shop.LineText.text);

        shop.Click(shop.Options()[1]);
        Assert.Equal("Thank you!", shop.LineText.text);
        Assert.Equal(7, shop.Currency.Money);
        // Only the reward's follow-up option is left, which shows the old options were replaced
        // rather than added to.
        Assert.Equal(new[] { "Bye" }, shop.OptionTexts());

        // The button set up again for a dimmed choice, then for a plain one, gets its colours back.
        var button = shop.Options()[0].GetComponent<DialogueOptionButton>();
        var icon = button.GetComponent<Image>();
        var flow = Object.FindFirstObjectByType<CustomerDialogueManager>();
        // This colour is taken while the button shows the plain "Bye" option, so it is the
        // undimmed colour to compare against.
        Color normal = icon.color;
        button.Setup(locked, flow);
        Assert.NotEqual(normal, icon.color);
        button.Setup(Option("Bye", null), flow);
        Assert.Equal(normal, icon.color);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void SellingAScrollOnTheCounterPaysWhatTheOptionReads()
    {
        EngineHost.Reset();
        var shop = new Shop();
        // A base price of 10 is what the sale price below is worked out from.
        var fire = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sigilId", "fire").SetField("basePrice", 10);
        var wantsFire = ScriptableObject.CreateInstance<ScrollRequirement>().SetField("sigilSymbol", fire);
        // The option's authored reputation change is 2. Its SellFrame continues to "Thanks!".
        var sell = Option("Sell", ScriptableObject.CreateInstance<SellFrame>()
                .SetField("nextFrameAfterSell", Line("Thanks!", Option("Bye", null))))
            .SetField("reputationChange", 2);
        // The line asks for a fire-sigil scroll, so "Sell" stays dimmed until such a scroll lies
        // on the counter.
        shop.Build(Shop.Visitor("Anna", Line("A fire scroll, please.", sell)
            .SetField("scrollRequirements", new[] { wantsFire })));
        Assert.False(shop.Options()[0].GetComponent<Button>().interactable);

        WorldScroll2D item = shop.DragOnCounter(Scroll.CreateSigil(fire, ElementType.Fire, 2));

        // 10 x (1 + 2 x 0.75) at reputation 100 = 25; reputation 2 authored + 2 stars = 4.
        Assert.Equal(new[] { "Sell +25$ +4(<>)" }, shop.OptionTexts());
        // Clicking pays the price shown on the label. Reputation starts at 100, so the 4 on the
        // label brings it to 104.
        shop.Click(shop.Options()[0]);

        Assert.Equal(25, shop.Currency.Money);
        Assert.Equal(104, shop.Currency.GlobalReputation);
        // Written as == rather than Assert.Null so that UnityEngine.Object's overloaded equality,
        // which treats a destroyed object as null, decides the result: the sold scroll is used up.
        Assert.True(item == null);
        Assert.Equal("Thanks!", shop.LineText.text);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ThreeWrongItemsSendTheVisitorAwayAndARefuseOptionCostsReputation()
    {
        EngineHost.Reset();
        var shop = new Shop();
        // Anna wants fire, so each water scroll dropped on the counter is wrong.
        var fire = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sigilId", "fire");
        var water = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sigilId", "water");
        var wantsFire = ScriptableObject.CreateInstance<ScrollRequirement>().SetField("sigilSymbol", fire);
        // The refuse option leads to a RejectFrame that shows "Pity." and offers no buttons.
        var refuse = Option("No", ScriptableObject.CreateInstance<RejectFrame>()
            .SetField("text", "Pity.").SetField("dialogueButtons", new List<DialogueButton>()));
        shop.Build(
            Shop.Visitor("Anna", Line("A fire scroll!", refuse).SetField("scrollRequirements", new[] { wantsFire })),
            Shop.Visitor("Boris", Line("Anything?", refuse)),
            Shop.Visitor("Clara", Line("Hi.", refuse)));

        // Each wrong scroll is thrown back: it has non-zero velocity right after the drop. The 30
        // frames let it fly clear before the next drop.
        for (int i = 0; i < 3; i++)
        {
            WorldScroll2D wrong = shop.DragOnCounter(Scroll.CreateSigil(water, ElementType.Water, 1));
            Assert.NotEqual(Vector2.zero, wrong.GetComponent<Rigidbody2D>().linearVelocity);
            EngineHost.Frames(30);
        }

        // 5% of 100 is lost and the second visitor comes (once: ending from outside does not advance).
        Assert.Equal(95, shop.Currency.GlobalReputation);
        Assert.Equal("Boris", CustomerManager.Instance.CurrentCustomer.Name);
        Assert.Equal("Anything?", shop.LineText.text);

        // The refuse loss is 5% of 95 = 4.75, shown and taken as 4, leaving 91.
        Assert.Equal(new[] { "No -4(<>)" }, shop.OptionTexts());
        shop.Click(shop.Options()[0]);
        Assert.Equal(91, shop.Currency.GlobalReputation);
        Assert.Equal("Pity.", shop.LineText.text);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void EndedDialogueCallsTheNextVisitorAndTheBedGivesDayTwoAfterTheLast()
    {
        EngineHost.Reset();
        var shop = new Shop();
        var bye = Option("Bye", null);
        shop.Build(Shop.Visitor("Anna", Line("First.", bye)), Shop.Visitor("Boris", Line("Second.", bye)),
            Shop.Visitor("Clara", Line("Next day.", bye), day: 1));
        var bed = new GameObject("Bed").AddComponent<NextDayInteraction>();

        shop.Click(shop.Options()[0]);
        Assert.Equal("Boris", CustomerManager.Instance.CurrentCustomer.Name);
        Assert.Equal("Second.", shop.LineText.text);

        // Boris is still at the counter, so the bed shows the sleep-blocked panel and the day
        // display stays at "1", which is day index 0 plus one.
        bed.Interact();
        EngineHost.Frame();
        Assert.True(shop.SleepBlockedPanel.activeSelf);
        Assert.Equal("1", shop.DayText.text);

        // Ending Boris's dialogue leaves nobody, because the only other visitor belongs to the
        // next day.
        shop.Click(shop.Options()[0]);
        Assert.Null(CustomerManager.Instance.CurrentCustomer);

        bed.Interact();
        EngineHost.Frame();
        // The bed now moves to day index 1, shown as "2", and Clara is already speaking while the
        // sleep panel is up.
        Assert.Equal("2", shop.DayText.text);
        Assert.True(shop.SleepPanel.activeSelf);
        Assert.Equal("Next day.", shop.LineText.text);
        // The sleep panel hides within 3.1 seconds of run time.
        EngineHost.RunSeconds(3.1f);
        Assert.False(shop.SleepPanel.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ActivateLevelObjectFrameShowsTheEndPanelAndSkipsFlaggedVisitors()
    {
        EngineHost.Reset();
        var shop = new Shop();
        // This frame activates the level's activatable object, wired to EndPanel in Build, marks
        // the end of the game and then moves on to "The end.".
        var finale = ScriptableObject.CreateInstance<ActivateLevelObjectFrame>()
            .SetField("nextFrameAfterActivation", Line("The end.", Option("Bye", null)));
        var bye = Option("Bye", null);
        // Boris and Dora carry the skip flag. Anna reaches the end, so neither of them appears,
        // and Clara is the only visitor left for the next day.
        shop.Build(Shop.Visitor("Anna", Line("Ready?", Option("Yes", finale))),
            Shop.Visitor("Boris", Line("Story.", bye), skipAfterEndOfGame: true),
            Shop.Visitor("Dora", Line("Story 2.", bye), day: 1, skipAfterEndOfGame: true),
            Shop.Visitor("Clara", Line("Next day.", bye), day: 1));

        shop.Click(shop.Options()[0]);
        Assert.True(shop.EndPanel.activeSelf);
        Assert.True(EndOfGameState.IsReached);
        Assert.Equal("The end.", shop.LineText.text);

        // After Anna's "Bye", Boris is skipped, which leaves nobody for the rest of day 0.
        shop.Click(shop.Options()[0]);
        Assert.Null(CustomerManager.Instance.CurrentCustomer);
        Assert.False(CustomerManager.Instance.HasRemainingVisitorsToday());

        new GameObject("Bed").AddComponent<NextDayInteraction>().Interact();
        EngineHost.Frame();
        Assert.Equal("Clara", CustomerManager.Instance.CurrentCustomer.Name);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ButtonNeedingACounterScrollIsDimmedUntilOneMatchesAndTakesIt()
    {
        EngineHost.Reset();
        var shop = new Shop();
        var fire = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sigilId", "fire");
        var wantsFire = ScriptableObject.CreateInstance<ScrollRequirement>().SetField("sigilSymbol", fire);
        // This option requires a matching scroll on the counter. Its requirement names only the
        // sigil, so a Light scroll with 0 stars still matches.
        var give = Option("Give it", Line("Got it."))
            .SetField("requiresCounterScroll", true).SetField("scrollRequirements", new[] { wantsFire });
        shop.Build(Shop.Visitor("Anna", Line("Show me.", give)));
        Assert.False(shop.Options()[0].GetComponent<Button>().interactable);

        WorldScroll2D item = shop.DragOnCounter(Scroll.CreateSigil(fire, ElementType.Light, 0));
        Assert.True(shop.Options()[0].GetComponent<Button>().interactable);
        // Clicking takes the scroll but pays nothing, because the option leads to a plain line,
        // not a SellFrame.
        shop.Click(shop.Options()[0]);

        Assert.True(item == null);
        Assert.Equal("Got it.", shop.LineText.text);
        Assert.Equal(0, shop.Currency.Money);
    }

    [Theory]
    [InlineData("fire", ElementType.Fire, 2, true)]
    [InlineData("water", ElementType.Fire, 2, false)]
    [InlineData("fire", ElementType.Water, 2, false)]
    [InlineData("fire", ElementType.Fire, 1, false)]
    public void ScrollRequirementChecksSigilElementAndMinimumStars(string sigil, ElementType element, int stars, bool expected)
    {
        EngineHost.Reset();
        var fire = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sigilId", "fire");
        var symbol = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sigilId", sigil);
        var requirement = ScriptableObject.CreateInstance<ScrollRequirement>()
            .SetField("sigilSymbol", fire).SetField("requireElement", true)
            .SetField("elementType", ElementType.Fire).SetField("minStars", 2);

        Assert.Equal(expected, requirement.IsSatisfiedBy(Scroll.CreateSigil(symbol, element, stars)));
        Assert.False(requirement.IsSatisfiedBy(null));
    }

    [Fact]
    public void OpenScrollRequirementAcceptsAnyScrollAndResourceRequirementOnlyItsResource()
    {
        EngineHost.Reset();
        var symbol = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sigilId", "any");
        var herb = ScriptableObject.CreateInstance<Resource>();
        var stone = ScriptableObject.CreateInstance<Resource>();
        var wantsHerb = ScriptableObject.CreateInstance<ResourceRequirement>().SetField("resource", herb);

        // A ScrollRequirement with no fields set accepts any scroll. A ResourceRequirement with no
        // resource set accepts none.
        Assert.True(ScriptableObject.CreateInstance<ScrollRequirement>()
            .IsSatisfiedBy(Scroll.CreateSigil(symbol, ElementType.Neutral, 0)));
        Assert.True(wantsHerb.IsSatisfiedBy(herb));
        Assert.False(wantsHerb.IsSatisfiedBy(stone));
        Assert.False(ScriptableObject.CreateInstance<ResourceRequirement>().IsSatisfiedBy(herb));
    }

    [Theory]
    [InlineData(10, 50, true)]
    [InlineData(10, 49, false)]
    public void CurrencyRequirementNeedsBothMinimums(int money, int reputation, bool expected)
    {
        EngineHost.Reset();
        var requirement = ScriptableObject.CreateInstance<CurrencyRequirement>()
            .SetField("minMoney", 10).SetField("minReputation", 50);

        // Money 10 meets the minimum of 10, but reputation 49 is one short of 50, so the second
        // case fails.
        Assert.Equal(expected, requirement.IsSatisfied(money, reputation));
    }

    [Fact]
    public void ScrollSaleGainIsTheSellOptionsChangePlusStarsCappedAtTheMaximum()
    {
        EngineHost.Reset();
        var symbol = ScriptableObject.CreateInstance<SigilSymbol>().SetField("sigilId", "s");
        var sell = Option("Sell", ScriptableObject.CreateInstance<SellFrame>()).SetField("reputationChange", 2);
        // The sell option is not the frame's first option, yet it is still found. At reputation
        // 498, the authored 2 plus 3 stars would be 5, but only 2 is given. That fits a cap of
        // 500, at which the resource case below gets 0.
        DialogueFrame frame = Line("?", Option("No", null), sell);

        Assert.Equal(2, ShopSaleEconomy.ComputeReputationGainOnSell(
            frame, Scroll.CreateSigil(symbol, ElementType.Fire, 3), 498));
    }

    [Fact]
    public void ResourceSaleGainUsesThePressedOptionOrTheFramesSellOption()
    {
        EngineHost.Reset();
        var sell = Option("Sell", ScriptableObject.CreateInstance<SellFrame>()).SetField("reputationChange", 3);
        var pressed = Option("Sell", ScriptableObject.CreateInstance<SellFrame>()).SetField("reputationChange", 6);
        DialogueFrame frame = Line("?", sell);
        var herb = ScriptableObject.CreateInstance<Resource>();

        // The pressed option's change of 6 wins over the frame's sell option. Without a pressed
        // option, the frame's 3 is used. At 500 reputation nothing is added.
        Assert.Equal(6, ShopSaleEconomy.ComputeReputationGainOnResourceSell(frame, herb, 100, pressed));
        Assert.Equal(3, ShopSaleEconomy.ComputeReputationGainOnResourceSell(frame, herb, 100, null));
        Assert.Equal(0, ShopSaleEconomy.ComputeReputationGainOnResourceSell(frame, herb, 500, pressed));
    }

    [Fact]
    public void RefuseLossIsFivePercentOfReputationAtLeastOne()
    {
        EngineHost.Reset();
        // 5% of 25 is 1.25, which is floored to 1.
        Assert.Equal(1, ShopSaleEconomy.ComputeReputationLossOnRefuse(25));
    }

    /// <summary>
    /// The shop scene: camera in the sale room, level, money, price calculator, visitor queue, the
    /// customer dialogue on a runtime with its panel and option prefab, and the counter.
    /// </summary>
    private sealed class Shop
    {
        /// <summary>
        /// The test-facing handles that Build fills: the currency, the panels the level and end
        /// frame toggle, and the dialogue's line, name and day texts.
        /// </summary>
        public CurrencyManager Currency;
        public GameObject SleepPanel, SleepBlockedPanel, EndPanel;
        public TMP_Text LineText, NameText, DayText;
        private Transform optionsContainer;
        private GameObject counter;
        private readonly List<ScheduledStoryCustomerEntry> schedule = new List<ScheduledStoryCustomerEntry>();

        /// <summary>
        /// End-of-game state is static and is also kept under a PlayerPrefs key, so both are
        /// cleared here to keep an earlier test's finale from skipping flagged visitors.
        /// </summary>
        public Shop()
        {
            EndOfGameState.ResetForNewGame();
            PlayerPrefs.DeleteKey("EndOfGameReached");
        }

        /// <summary>
        /// The day parameter is the day index, so day 0 is displayed as "1".
        /// </summary>
        public static ScheduledStoryCustomerEntry Visitor(string name, DialogueFrame frame, int day = 0, bool skipAfterEndOfGame = false) =>
            new ScheduledStoryCustomerEntry
            {
                DayIndex = day,
                Customer = ScriptableObject.CreateInstance<StoryCustomer>().SetField("customerName", name)
                    .SetField("dialogueFrame", frame).SetField("skipAfterEndOfGame", skipAfterEndOfGame)
            };

        /// <summary>
        /// QueuePriority follows argument order, so visitors are scheduled in the order they are
        /// passed.
        /// </summary>
        public void Build(params ScheduledStoryCustomerEntry[] visitors)
        {
            for (int i = 0; i < visitors.Length; i++)
            {
                visitors[i].QueuePriority = i;
                schedule.Add(visitors[i]);
            }

            // Days 0 and 1 are listed as quest-only, matching the days these tests schedule
            // visitors for.
            var config = ScriptableObject.CreateInstance<ShopVisitorGenerationConfig>()
                .SetField("scheduledStoryCustomers", schedule).SetField("questOnlyDayIndices", new List<int> { 0, 1 });

            // New objects start active, so only EndPanel is switched off. The finale test can then
            // see the end frame turn it on.
            SleepPanel = new GameObject("Sleep");
            SleepBlockedPanel = new GameObject("Sleep Blocked");
            EndPanel = new GameObject("End Of Game");
            EndPanel.SetActive(false);
            // The level holds the sleep panel, the sleep-blocked panel and EndPanel as the object
            // an ActivateLevelObjectFrame turns on.
            var level = new GameObject("Level").AddComponent<LevelController>()
                .SetField("sleepPanel", SleepPanel).SetField("sleepBlockedPanel", SleepBlockedPanel)
                .SetField("activatableObject", EndPanel);
            level.PhysicalObjects = new List<GameObject>();
            // After the level: the camera's first placement calls LevelController.Instance.
            Rooms(0f, CameraSceneId.SaleRoom);

            // The currency is left at its defaults, which the tests rely on as 0 money and 100
            // reputation.
            Currency = new GameObject("Currency").AddComponent<CurrencyManager>();
            new GameObject("Prices").AddComponent<ScrollPriceCalculator>();

            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            new GameObject("EventSystem", typeof(EventSystem));
            var runtime = DialogueWindow(canvas.transform, out GameObject panel, out LineText, out RectTransform options);
            // The name text is looked up by the child name "Name" under the panel that
            // DialogueWindow builds.
            NameText = panel.transform.Find("Name").GetComponent<TMP_Text>();
            optionsContainer = options;
            var dialogue = new GameObject("Customer Dialogue").AddComponent<CustomerDialogueManager>()
                .SetField("dialogueRuntime", runtime);
            DayText = new GameObject("Day").AddComponent<TextMeshProUGUI>();
            // The customer manager gets the visitor config, the day text it writes into and the
            // dialogue it starts for each visitor.
            new GameObject("Customers").AddComponent<CustomerManager>().SetField("visitorGeneration", config)
                .SetField("spritesRender", new CharacterSpritesRender()).SetField("timeText", DayText)
                .SetField("customerDialogueManager", dialogue);

            // A trigger collider with a ProductArea tied to the dialogue: scrolls dropped here are
            // offered to the current visitor.
            counter = new GameObject("Counter");
            counter.transform.position = new Vector3(7.5f, -3f, 0f); // right of the dialogue panel
            counter.AddComponent<BoxCollider2D>().isTrigger = true;
            counter.AddComponent<ProductArea>().SetField("customerDialogueManager", dialogue);

            // After the load, one frame brings the first scheduled visitor and that visitor's
            // first line.
            EngineHost.LoadScene();
            EngineHost.Frame();
        }

        /// <summary>A scroll lying above the counter, pressed, dragged over it and released there.</summary>
        public WorldScroll2D DragOnCounter(Scroll scroll)
        {
            // The scroll needs a collider to be grabbed and a Rigidbody2D for the velocity the
            // tests read.
            var item = new GameObject("Scroll", typeof(BoxCollider2D), typeof(Rigidbody2D)).AddComponent<WorldScroll2D>();
            // The scroll starts 4 units above the counter, so it only reaches the counter by being
            // dragged.
            item.transform.position = counter.transform.position + new Vector3(0f, 4f, 0f);
            item.Init(scroll);
            // The press lands on the scroll's screen position, and the following frame picks the
            // scroll up.
            EngineHost.MoveMouse(Camera.main.WorldToScreenPoint(item.transform.position));
            EngineHost.PressMouse();
            EngineHost.Frame();
            // Two frames with the mouse over the counter let the held scroll follow it there.
            EngineHost.MoveMouse(Camera.main.WorldToScreenPoint(counter.transform.position));
            EngineHost.Frames(2);
            Assert.Equal(Vector2.zero, item.GetComponent<Rigidbody2D>().linearVelocity); // not thrown while held
            // Releasing over the counter and running one frame lets the counter's ProductArea
            // handle the drop.
            EngineHost.ReleaseMouse();
            EngineHost.Frame();
            return item;
        }

        public List<GameObject> Options()
        {
            var options = new List<GameObject>();
            // Children are listed in sibling order, which is the order the option buttons appear
            // in.
            foreach (Transform child in optionsContainer) options.Add(child.gameObject);
            return options;
        }

        public string[] OptionTexts() =>
            Options().ConvertAll(o => o.GetComponentInChildren<TMP_Text>(true).text).ToArray();

        public void Click(GameObject option)
        {
            Assert.True(EngineHost.ClickUI(Center(option.transform)));
            EngineHost.Frame();
        }
    }
}

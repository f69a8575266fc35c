/*
 * Runs whole-game scenarios through EngineHost: each test resets the host, builds a World, adds
 * shops, days, sprites or buttons as needed, and only then calls LoadScene. Input is simulated by
 * clicks at screen points, where ClickUI aims at a UI centre and ClickWorld projects a world point
 * through the camera. Time moves through Frame, Frames or RunSeconds, so the waits in assertions
 * are simulated seconds. The tests under "jobs" exercise features end to end. The ones under
 * "rules" pin limits: cart caps, clamping when money drops, daily stock, crafting rows that share
 * a resource, and the price floor. World and Shop hold the objects and UI handles that the
 * assertions read.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneKit;

/// <summary>
/// The ink shop and its workshop, the shop door's day gate, travel between
/// locations, world hover and click, notifications, per-character reputation, visitor and idle
/// animation, ink compatibility and scroll prices; then the rules they rest on.
/// </summary>
public class ShopAndWorldTests
{
    // ---------------------------------------------------------------- jobs

    [Fact]
    public void BuyInk_DoorOpensShopkeeperDialogueAndConfirmBuysTheCappedCart()
    {
        EngineHost.Reset();
        // 250 money with packs at 100 lets the cart hold at most two packs.
        var w = new World(money: 250);
        Shop shop = w.AddShop(dailyPacks: 10, pricePerPack: 100);
        // x 3 lies inside the sale room view, which the camera shows from x 0.
        SpriteRenderer door = w.AddSprite("Door", new Vector3(3f, 0f, 0f));
        door.gameObject.AddComponent<ShopOpenerInteraction>()
            .SetField("sceneId", CameraSceneId.InkShop).SetField("shopController", shop.Controller);
        EngineHost.LoadScene();
        EngineHost.Frame();

        // The dialogue is asserted before any further frame, so it must open during the click
        // itself.
        w.ClickWorld(door.transform.position);
        Assert.True(w.DialoguePanel.activeSelf);
        Assert.Equal("Продавец", w.DialogueName.text);
        Assert.Equal("Чем могу помочь?", w.DialogueLine.text);
        // The scene change needs one more frame; the ink shop spot is at x 20 and the camera keeps
        // z -10.
        EngineHost.Frame();
        Assert.Equal(CameraSceneId.InkShop, w.Scenes.ActiveScene);
        Assert.Equal(new Vector3(20f, 0f, -10f), w.Camera.transform.position);

        // Three presses, but only two packs fit the money, so the third press must leave the cart
        // at two.
        for (int i = 0; i < 3; i++)
            Assert.True(EngineHost.ClickUI(Center(shop.Plus)));
        Assert.Equal("2×100", shop.Quantity.text); // 250 money buys two packs of 100
        Assert.Equal("200", shop.CartTotal.text);
        Assert.True(EngineHost.ClickUI(Center(shop.Confirm)));

        // 250 - 200 = 50 money left, two packs of 100 give 200 ink, stock drops from 10 to 8, and
        // the cart is emptied.
        Assert.Equal(50, w.Currency.Money);
        Assert.Equal(200, w.Inventory.GetInkCount(shop.Ink));
        Assert.Equal("8", shop.Available.text);
        Assert.Equal("0", shop.Quantity.text);
        Assert.Equal("Деньги: 50", shop.Money.text);
        // The acquisition notice shows up only after a frame, as one panel for the whole 200 ink.
        EngineHost.Frame();
        AcquisitionNotificationPanel notice = Assert.Single(w.Notices());
        Assert.Equal("Синие чернила", Text(notice, "Title"));
        Assert.Equal("×200", Text(notice, "Amount"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void MakeInk_WorkshopTabCreatesInkFromResourcesAndMoneyAndRefusesWhenShort()
    {
        EngineHost.Reset();
        // 100 money and 3 herbs, with a row that takes 1 herb and 40 money per craft, so money is
        // the limit here.
        var w = new World(money: 100);
        Shop shop = w.AddShop(dailyPacks: 10, pricePerPack: 100);
        Resource herb = ScriptableObject.CreateInstance<Resource>();
        w.Inventory.SetField("resources", new List<ResourceEntry> { new ResourceEntry { resource = herb, count = 3 } });
        ShopInkCraftRow row = shop.AddCraftRow(herb, perCraft: 1, cost: 40, out Button plus, out TMP_Text quantity);
        EngineHost.LoadScene();
        EngineHost.Frame();

        // Opening the workshop tab relabels the shared confirm button.
        Assert.True(EngineHost.ClickUI(Center(shop.WorkshopTab)));
        Assert.Equal("Создать", shop.ConfirmLabel.text);
        // Three presses are allowed by the herbs, but 3 × 40 = 120 is more than 100, so the cart
        // stops at two.
        for (int i = 0; i < 3; i++)
            EngineHost.ClickUI(Center(plus));
        Assert.Equal("2×100", quantity.text); // 100 money pays for two crafts at 40
        Assert.True(EngineHost.ClickUI(Center(shop.Confirm)));

        // 100 - 2 × 40 = 20 money, 3 - 2 × 1 = 1 herb, and two crafts give 200 ink.
        Assert.Equal(20, w.Currency.Money);
        Assert.Equal(1, w.Inventory.GetResourceCount(herb));
        Assert.Equal(200, w.Inventory.GetInkCount(row.ResultInk));
        // With 20 money left, one more press adds nothing and confirm stays disabled.
        EngineHost.ClickUI(Center(plus));
        Assert.Equal("0", quantity.text); // 20 money is short of one craft
        Assert.False(shop.Confirm.interactable);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ShopDoorOpensFromDayThree()
    {
        EngineHost.Reset();
        var w = new World(money: 0);
        // No visitors are scheduled, so the tests can sleep through each day.
        w.AddDays();
        SpriteRenderer door = w.AddSprite("Door", new Vector3(3f, 0f, 0f));
        door.gameObject.AddComponent<MovingInteraction>().SetField("sceneId", CameraSceneId.Street1);
        // The gate sits beside the door's MovingInteraction and is expected to switch its
        // Clickable2D and collider off before day 3.
        door.gameObject.AddComponent<ShopExitDayGate>();
        SpriteRenderer bed = w.AddSprite("Bed", new Vector3(-3f, 0f, 0f));
        bed.gameObject.AddComponent<NextDayInteraction>();
        EngineHost.LoadScene();
        EngineHost.Frame();

        // On days 1 and 2 a click on the closed door must leave the room as it is, and the bed
        // then moves to the next day. On day 3 the door takes the camera to the street and the
        // loop ends.
        for (int day = 1; day <= 3; day++)
        {
            Assert.Equal(day.ToString(), w.DayText.text);
            bool open = day >= 3;
            Assert.Equal(open, door.GetComponent<Clickable2D>().enabled);
            Assert.Equal(open, door.GetComponent<Collider2D>().enabled);
            w.ClickWorld(door.transform.position);
            EngineHost.Frame();
            Assert.Equal(open ? CameraSceneId.Street1 : CameraSceneId.SaleRoom, w.Scenes.ActiveScene);
            if (open)
                break;
            w.ClickWorld(bed.transform.position);
            // 3.2 s covers the sleep transition, after which the day text is expected to read the
            // next day.
            EngineHost.RunSeconds(3.2f);
        }
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Travel_SceneButtonMovesTheCameraWhileInteractionAndMoveFrameTeleport()
    {
        EngineHost.Reset();
        var w = new World(money: 0);
        // Two travel buttons sit at fixed screen points, far enough apart not to overlap.
        Button toStreet = w.AddTravelButton(CameraSceneId.Street1, new Vector2(100f, 100f));
        Button toShop = w.AddTravelButton(CameraSceneId.InkShop, new Vector2(300f, 100f));
        SpriteRenderer sign = w.AddSprite("Sign", new Vector3(3f, 0f, 0f));
        sign.gameObject.AddComponent<MovingInteraction>().SetField("sceneId", CameraSceneId.InkShop);
        var views = new List<CameraSceneId>();
        EngineHost.LoadScene();
        // Subscribed after LoadScene but before the first frame, so every view change the test
        // causes is recorded.
        w.Scenes.OnViewChanged += views.Add;
        EngineHost.Frame();

        // A MovingInteraction jumps the camera instead of moving it there.
        w.ClickWorld(sign.transform.position);
        Assert.Equal(CameraSceneId.SaleRoom, w.Scenes.ActiveScene); // the teleport waits a frame
        EngineHost.Frame();
        Assert.Equal(new Vector3(20f, 0f, -10f), w.Camera.transform.position);

        // A CameraMoveFrame started as a dialogue moves the camera back to x 0 at once and leaves
        // no dialogue running.
        var frame = ScriptableObject.CreateInstance<CameraMoveFrame>().SetField("targetScene", CameraSceneId.SaleRoom);
        w.Dialogue.StartDialog(frame, "Продавец");
        Assert.Equal(new Vector3(0f, 0f, -10f), w.Camera.transform.position);
        Assert.False(w.Dialogue.HasDialogueInProgress);

        Assert.True(EngineHost.ClickUI(Center(toStreet)));
        EngineHost.RunSeconds(1f); // 40 units at 0.05 s each take 2 s
        // Still the sale room after 1 s, since the 40-unit move to the street needs 2 s.
        Assert.Equal(CameraSceneId.SaleRoom, w.Scenes.ActiveScene);
        Assert.True(EngineHost.ClickUI(Center(toShop))); // ignored while the camera moves
        // 1 + 1.1 = 2.1 s is past the 2 s move, so the camera rests at the street spot at x 40.
        EngineHost.RunSeconds(1.1f);
        Assert.Equal(new Vector3(40f, 0f, -10f), w.Camera.transform.position);
        // One view change each from the sign, the move frame and the street button; the ignored
        // shop press adds none.
        Assert.Equal(new[] { CameraSceneId.InkShop, CameraSceneId.SaleRoom, CameraSceneId.Street1 }, views);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void WorldHover_HighlightsTheTopSpriteAndClickRunsItUnlessUiCoversOrAnItemIsHeld()
    {
        EngineHost.Reset();
        var w = new World(money: 0);
        // Two clickable sprites 0.3 apart, the front one drawn above through sortingOrder 5.
        SpriteRenderer back = w.AddSprite("Back", new Vector3(3f, 0f, 0f));
        back.gameObject.AddComponent<MovingInteraction>().SetField("sceneId", CameraSceneId.Street1);
        SpriteRenderer front = w.AddSprite("Front", new Vector3(3.3f, 0f, 0f));
        front.sortingOrder = 5;
        front.gameObject.AddComponent<MovingInteraction>().SetField("sceneId", CameraSceneId.InkShop);
        // The point midway between the two sprites, where a single pointer position lies over
        // both.
        Vector3 overlap = new Vector3(3.15f, 0f, 0f);
        // A 200×200 UI image centred over that point, switched off until the test needs it to
        // cover the sprites.
        Image cover = w.AddUiImage("Cover", w.Camera.WorldToScreenPoint(overlap), new Vector2(200f, 200f));
        cover.gameObject.SetActive(false);
        EngineHost.LoadScene();
        EngineHost.Frame();

        EngineHost.MoveMouse(w.Camera.WorldToScreenPoint(overlap));
        EngineHost.Frame();
        // Only the top sprite is highlighted; the one below keeps its white colour.
        Assert.Equal(Highlight, front.color);
        Assert.Equal(Color.white, back.color);

        // With UI over the point, a click must neither highlight nor travel.
        cover.gameObject.SetActive(true);
        w.ClickWorld(overlap);
        EngineHost.Frame();
        Assert.Equal(Color.white, front.color);
        Assert.Equal(CameraSceneId.SaleRoom, w.Scenes.ActiveScene);

        cover.gameObject.SetActive(false);
        // The hold is static state, so the finally block releases it even if an assertion throws,
        // and later tests do not start holding an item.
        PlayerHeldItemTracker.RegisterHold();
        try
        {
            w.ClickWorld(overlap);
            EngineHost.Frame();
            Assert.Equal(Color.white, front.color);
            Assert.Equal(CameraSceneId.SaleRoom, w.Scenes.ActiveScene);
        }
        finally
        {
            PlayerHeldItemTracker.UnregisterHold();
        }

        // With no cover and no held item, the click runs the front sprite's interaction.
        w.ClickWorld(overlap);
        EngineHost.Frame();
        Assert.Equal(CameraSceneId.InkShop, w.Scenes.ActiveScene);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Notifications_RewardShowsAPanelPerGainThatFadesInStaysFadesOutAndIsDestroyed()
    {
        EngineHost.Reset();
        var w = new World(money: 0);
        EngineHost.LoadScene();
        // One reward frame carrying 30 money and 5 reputation yields two separate gains.
        var reward = ScriptableObject.CreateInstance<RewardFrame>().SetField("money", 30).SetField("reputation", 5);

        RewardFrameApplier.Apply(reward);
        // Two frames let both panels appear, and the money panel has begun fading in.
        EngineHost.Frames(2);
        Assert.Equal(new[] { "+5", "+30" }, Amounts(w.Notices())); // newest first from the bottom edge
        // The panels are listed with the reputation gain first, so the money panel is index 1.
        AcquisitionNotificationPanel money = w.Notices()[1];
        Assert.Equal("Монеты", Text(money, "Title"));
        Assert.Same(w.MoneyIcon, money.transform.Find("Icon").GetComponent<Image>().sprite);
        float alpha = money.CanvasGroup.alpha;
        Assert.InRange(alpha, 0.01f, 0.99f);
        // After 1 s the fade-in is complete and alpha is 1.
        EngineHost.RunSeconds(1f);
        Assert.Equal(1f, money.CanvasGroup.alpha);
        // After 2.5 s more (3.5 s in all) the panel is partly faded out again.
        EngineHost.RunSeconds(2.5f);
        Assert.InRange(money.CanvasGroup.alpha, 0.01f, 0.99f);
        // At 4 s in all the panel is gone, and the 30 money stays applied.
        EngineHost.RunSeconds(0.5f);
        Assert.Empty(w.Notices());
        Assert.Equal(30, w.Currency.Money);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void CharacterReputation_SeededChangedReadAndAnnounced()
    {
        EngineHost.Reset();
        // Only "smith" is seeded, starting at 10.
        var reps = new GameObject("Reputation").AddComponent<CharacterReputationManager>()
            .SetField("initialReputations", new List<CharacterRepData> { new CharacterRepData("smith", 10) });
        EngineHost.LoadScene();
        var seen = new List<(string, int)>();
        // Instance is the same manager as reps; the handler logs each character id with its new
        // value.
        CharacterReputationManager.Instance.OnCharacterReputationChanged += (id, v) => seen.Add((id, v));

        // Adding to a seeded character gives 10 + 5 = 15, and removing from an unseeded one starts
        // from 0 and gives -3.
        reps.AddReputation("smith", 5);
        reps.RemoveReputation("witch", 3);

        Assert.Equal(15, reps.GetReputation("smith"));
        Assert.Equal(-3, reps.GetReputation("witch"));
        Assert.Equal(0, reps.GetReputation("nobody"));
        // The event carries the new totals, not the deltas, in call order.
        Assert.Equal(new[] { ("smith", 15), ("witch", -3) }, seen);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void VisitorAnimation_ArriveAndDepartTriggersHoldTheVisitForTheirWaits()
    {
        EngineHost.Reset();
        var w = new World(money: 0);
        var visitor = ScriptableObject.CreateInstance<StoryCustomer>();
        // The single visitor is scheduled for day 1 and arrives when the scene loads.
        CustomerManager customers = w.AddDays(visitor);
        var figure = new GameObject("Visitor");
        Animator animator = figure.AddComponent<Animator>();
        figure.AddComponent<CustomerVisitAnimator>().SetField("standardAnimator", animator);
        EngineHost.LoadScene();
        EngineHost.Frame();

        // The triggers are read straight from the animator's set, so the test sees a trigger as
        // set until it is cleared.
        Assert.True(IsTriggerSet(animator, "Arrive"));
        EngineHost.RunSeconds(0.9f); // the arrive clip's 1 s wait
        Assert.True(customers.IsVisitTransitionRunning);
        EngineHost.RunSeconds(0.2f);
        // At 1.1 s the 1 s arrival wait is over, so the visit transition no longer runs.
        Assert.False(customers.IsVisitTransitionRunning);

        // Sending the visitor away swaps the Arrive trigger for Depart.
        customers.NextCustomer();
        Assert.True(IsTriggerSet(animator, "Depart"));
        Assert.False(IsTriggerSet(animator, "Arrive"));
        EngineHost.RunSeconds(0.7f); // the depart clip's 0.8 s wait
        Assert.Same(visitor, customers.CurrentCustomer);
        EngineHost.RunSeconds(0.2f);
        // After 0.9 s the 0.8 s departure has finished, no customer is left and sleeping is
        // allowed.
        Assert.Null(customers.CurrentCustomer);
        Assert.True(customers.CanSleepToday);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void VisitorAnimation_NextDialogueWaitsForThePlayerWhoLeftDuringTheArrival()
    {
        EngineHost.Reset();
        var w = new World(money: 0);
        // Two visitors with a line each; the second one's line is the one expected after the
        // player comes back.
        CustomerManager customers = w.AddDays(ScriptableObject.CreateInstance<StoryCustomer>().SetField("dialogueFrame", NewLine("Hello.")),
            ScriptableObject.CreateInstance<StoryCustomer>().SetField("dialogueFrame", NewLine("Just passing by.")));
        // The dialogue manager uses the world's dialogue runtime, so its panel and line text are
        // the ones asserted on.
        customers.SetField("customerDialogueManager",
            new GameObject("Talk").AddComponent<CustomerDialogueManager>().SetField("dialogueRuntime", w.Dialogue));
        var figure = new GameObject("Visitor");
        figure.AddComponent<CustomerVisitAnimator>().SetField("standardAnimator", figure.AddComponent<Animator>());
        Button away = w.AddTravelButton(CameraSceneId.InkShop, new Vector2(100f, 100f));
        Button back = w.AddTravelButton(CameraSceneId.SaleRoom, new Vector2(300f, 100f));
        EngineHost.LoadScene();
        // 1.1 s lets the first visitor's 1 s arrival finish before the test moves on.
        EngineHost.RunSeconds(1.1f);

        customers.NextCustomer();
        EngineHost.RunSeconds(0.3f);
        Assert.True(EngineHost.ClickUI(Center(away))); // the camera gets there during the 1 s arrival after the 0.8 s departure
        // Two seconds later the camera is in the ink shop and no dialogue has opened there.
        EngineHost.RunSeconds(2f);
        Assert.Equal(CameraSceneId.InkShop, w.Scenes.ActiveScene);
        Assert.False(w.DialoguePanel.activeSelf);
        Assert.True(EngineHost.ClickUI(Center(back)));
        // Once the camera is back in the sale room, the second visitor's dialogue shows.
        EngineHost.RunSeconds(2.5f);
        Assert.True(w.DialoguePanel.activeSelf);
        Assert.Equal("Just passing by.", w.DialogueLine.text);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ArmSwing_RotatesAroundThePivotBetweenItsAngles()
    {
        EngineHost.Reset();
        var pivot = new GameObject("Shoulder");
        var arm = new GameObject("Arm");
        // The arm starts one unit along +x from the pivot at the origin, so its angle starts at
        // 0°.
        arm.transform.position = new Vector3(1f, 0f, 0f);
        arm.AddComponent<ArmPivotSwing>().SetField("pivot", pivot.transform);
        EngineHost.LoadScene();

        float lowest = 0f, highest = 0f;
        // 120 frames are 2 s at 1/60 s per frame. At 30°/s the swing reaches -8° after about 0.27
        // s, then +8° after another 0.53 s, and keeps going.
        for (int i = 0; i < 120; i++) // 2 s at 30°/s: clockwise to -8°, back up to +8°, and so on
        {
            EngineHost.Frame();
            Vector3 p = arm.transform.position;
            // Checked to three decimal places: the swing rotates about the pivot and never changes
            // the radius.
            Assert.Equal(1.0, System.Math.Sqrt(p.x * p.x + p.y * p.y), 3); // the distance to the pivot stays
            float angle = (float)(System.Math.Atan2(p.y, p.x) * 180.0 / System.Math.PI);
            lowest = System.Math.Min(lowest, angle);
            highest = System.Math.Max(highest, angle);
            // Six frames (i 0 to 5) are 0.1 s, which is 3° clockwise at 30°/s.
            if (i == 5)
                Assert.Equal(-3f, angle, 2); // 0.1 s clockwise
            if (i == 59) // hidden and shown mid-swing, as the workbench hides the world: the range stays
            {
                arm.SetActive(false);
                arm.SetActive(true);
            }
        }

        Assert.Equal(-8f, lowest, 2);
        Assert.Equal(8f, highest, 2);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void InkCompatibilityAndPrice_ConfiguredBonusAndPriceFromBaseStarsAndReputation()
    {
        EngineHost.Reset();
        Ink fire = NewInk("Красные чернила");
        // Fire is listed twice for the same ink, at 20 and at 99.
        var config = ScriptableObject.CreateInstance<InkCompatibilityConfig>().SetField("inkCompatibilities",
            new List<InkElementCompatibility>
            {
                new InkElementCompatibility
                {
                    ink = fire,
                    elementCompatibilityBonus = new List<ElementCompatibilityBonus>
                    {
                        new ElementCompatibilityBonus { elementType = ElementType.Fire, compatibility = 20 },
                        new ElementCompatibilityBonus { elementType = ElementType.Fire, compatibility = 99 },
                    }
                }
            });
        // The global reputation of 200 feeds into the scroll price asserted below.
        new GameObject("Currency").AddComponent<CurrencyManager>().SetField("globalReputation", 200);
        new GameObject("Prices").AddComponent<ScrollPriceCalculator>();
        EngineHost.LoadScene();

        // The assertion expects the first matching entry's 20, not the later 99; an element with
        // no entry and an ink with no entry both give 0.
        Assert.Equal(20, config.GetCompatibility(fire, ElementType.Fire));
        Assert.Equal(0, config.GetCompatibility(fire, ElementType.Water));
        Assert.Equal(0, config.GetCompatibility(NewInk("Синие чернила"), ElementType.Fire));
        Scroll scroll = Scroll.CreateSigil(NewSymbol(basePrice: 10), ElementType.Fire, stars: 2);
        Assert.Equal(50, ScrollPriceCalculator.Instance.CalculatePrice(scroll)); // 10 × 2.5 × 2
        Assert.Empty(EngineHost.Exceptions);
    }

    // ---------------------------------------------------------------- rules

    [Theory]
    [InlineData(1000, 10, 999, 5, 5)] // nothing binds
    [InlineData(1000, 3, 999, 5, 3)] // today's stock
    [InlineData(1000, 10, 1, 5, 1)] // the row's cart max
    [InlineData(50, 10, 999, 2, 0)] // cannot afford one pack
    public void ShopCart_PlusIsCappedByStockCartMaxAndMoney(int money, int dailyPacks, int cartMax, int presses, int expected)
    {
        EngineHost.Reset();
        var w = new World(money);
        // AddShop's last argument sets the row's maxCartQuantity.
        Shop shop = w.AddShop(dailyPacks, pricePerPack: 100, cartMax);
        EngineHost.LoadScene();

        // The cart is bounded by the smallest of stock, cartMax and money / 100. In the first case
        // that is min(10, 999, 10) = 10, so all 5 presses count; with 50 money nothing fits.
        for (int i = 0; i < presses; i++)
            EngineHost.ClickUI(Center(shop.Plus));

        Assert.Equal(expected == 0 ? "0" : $"{expected}×100", shop.Quantity.text);
        Assert.Equal(expected > 0, shop.Confirm.interactable);
        // A minus press drops one pack, or stays at "0" when the cart had one pack or none.
        EngineHost.ClickUI(Center(shop.Minus));
        Assert.Equal(expected > 1 ? $"{expected - 1}×100" : "0", shop.Quantity.text);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ShopCart_ClampsWhenMoneyIsSpentElsewhere()
    {
        EngineHost.Reset();
        var w = new World(money: 500);
        Shop shop = w.AddShop(dailyPacks: 10, pricePerPack: 100);
        EngineHost.LoadScene();
        // Four packs cost 400 of the 500 money.
        for (int i = 0; i < 4; i++)
            EngineHost.ClickUI(Center(shop.Plus));

        // Spending 300 outside the shop leaves 200, and the cart must shrink to the 2 packs that
        // still fit.
        w.Currency.TrySpendMoney(300);

        Assert.Equal("2×100", shop.Quantity.text);
        Assert.Equal("200", shop.CartTotal.text);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void DailyStock_PurchasesLowerTodaysStockUntilTheNextDay()
    {
        EngineHost.Reset();
        var w = new World(money: 10000);
        w.AddDays();
        Shop shop = w.AddShop(dailyPacks: 3, pricePerPack: 100);
        SpriteRenderer bed = w.AddSprite("Bed", new Vector3(-3f, 0f, 0f));
        bed.gameObject.AddComponent<NextDayInteraction>();
        EngineHost.LoadScene();
        EngineHost.Frame();

        // Buying two of the three daily packs leaves one for today.
        BuyPacks(shop, 2);
        Assert.Equal("1", shop.Available.text);
        // Two presses add only the one pack still in stock.
        EngineHost.ClickUI(Center(shop.Plus));
        EngineHost.ClickUI(Center(shop.Plus));
        Assert.Equal("1×100", shop.Quantity.text); // one pack is left today

        // Sleeping clears the cart and resets the stock to 3.
        w.ClickWorld(bed.transform.position);
        EngineHost.RunSeconds(3.2f);
        Assert.Equal("2", w.DayText.text);
        Assert.Equal("0", shop.Quantity.text);
        Assert.Equal("3", shop.Available.text);
        BuyPacks(shop, 3);
        Assert.Equal("0", shop.Available.text);
        // Five packs bought over the two days give 500 ink and cost 500 money.
        Assert.Equal(500, w.Inventory.GetInkCount(shop.Ink));
        Assert.Equal(9500, w.Currency.Money);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void InkCraft_RefusesACartThatTwoRowsSharingAResourceCannotPay()
    {
        EngineHost.Reset();
        var w = new World(money: 1000);
        Shop shop = w.AddShop(dailyPacks: 10, pricePerPack: 100);
        Resource herb = ScriptableObject.CreateInstance<Resource>();
        // Only 2 herbs, while each of the two rows below needs 2 herbs per craft.
        w.Inventory.SetField("resources", new List<ResourceEntry> { new ResourceEntry { resource = herb, count = 2 } });
        ShopInkCraftRow first = shop.AddCraftRow(herb, perCraft: 2, cost: 10, out Button plusFirst, out TMP_Text quantityFirst);
        ShopInkCraftRow second = shop.AddCraftRow(herb, perCraft: 2, cost: 10, out Button plusSecond, out _);
        EngineHost.LoadScene();
        EngineHost.ClickUI(Center(shop.WorkshopTab));

        EngineHost.ClickUI(Center(plusFirst));
        EngineHost.ClickUI(Center(plusFirst));
        // Each row on its own can pay for one craft, so each row caps at 1 and confirm stays
        // enabled.
        EngineHost.ClickUI(Center(plusSecond));
        Assert.Equal("1×100", quantityFirst.text); // two herbs pay for one craft at two each
        Assert.True(shop.Confirm.interactable); // each row alone has its herbs
        // Together the cart needs 4 herbs, so the whole purchase is refused: money, herbs and both
        // inks stay unchanged.
        EngineHost.ClickUI(Center(shop.Confirm));

        Assert.Equal(1000, w.Currency.Money);
        Assert.Equal(2, w.Inventory.GetResourceCount(herb));
        Assert.Equal(0, w.Inventory.GetInkCount(first.ResultInk));
        Assert.Equal(0, w.Inventory.GetInkCount(second.ResultInk));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ScrollPrice_NeverBelowTheBasePrice()
    {
        EngineHost.Reset();
        var prices = new GameObject("Prices").AddComponent<ScrollPriceCalculator>();
        EngineHost.LoadScene();

        Scroll scroll = Scroll.CreateSigil(NewSymbol(20), ElementType.Fire, 1);

        // The reputation is passed in as 25; the formula gives 8.75, so the result is raised to
        // the base price of 20.
        Assert.Equal(20, prices.CalculatePrice(scroll, 25)); // 20 × 1.75 × 0.25 = 8.75
        Assert.Empty(EngineHost.Exceptions);
    }

    // ---------------------------------------------------------------- scene helpers

    private static readonly Color Highlight = new Color(1f, 0.9f, 0.4f, 1f);

    /// <summary>
    /// The world every job runs in: a camera with its mover, the camera scenes (sale room at x 0,
    /// ink shop at 20, street at 40, craft room at 60, workbench at 80), the level, money,
    /// inventory, the dialogue window, the notification stack and a UI canvas with an event system.
    /// </summary>
    private sealed class World
    {
        /// <summary>
        /// Handles for the assertions; all of them are set in the constructor.
        /// </summary>
        public readonly Camera Camera;
        public readonly CameraSceneController Scenes;
        public readonly CurrencyManager Currency;
        public readonly Inventory Inventory;
        public readonly DialogueWindowRuntime Dialogue;
        public readonly GameObject DialoguePanel;
        public readonly TMP_Text DialogueName;
        public readonly TMP_Text DialogueLine;
        public readonly RectTransform Canvas;
        public readonly Sprite MoneyIcon;
        /// <summary>
        /// Set only by AddDays, so it stays null in worlds built without days.
        /// </summary>
        public TMP_Text DayText;
        private readonly RectTransform notices;

        public World(int money)
        {
            // Five spots 20 units apart along x, with the sale room at x 0 as the initial scene.
            Scenes = Rooms(20f, CameraSceneId.SaleRoom, CameraSceneId.InkShop, CameraSceneId.Street1, CameraSceneId.CraftRoom, CameraSceneId.Craft);
            Camera = Camera.main;
            // The camera keeps z -10 for every spot, as the asserted positions show.
            Camera.transform.position = new Vector3(0f, 0f, -10f);
            new GameObject("Level").AddComponent<LevelController>()
                .SetField("sleepPanel", new GameObject("Sleep panel"))
                .PhysicalObjects = new List<GameObject>();
            Currency = new GameObject("Currency").AddComponent<CurrencyManager>().SetField("money", money);
            // An empty window list, since these tests do not use the inventory window.
            Inventory = new GameObject("Inventory").AddComponent<Inventory>()
                .SetField("inventoryWindows", new List<InventoryWindow>());
            // ClickUI needs an EventSystem in the scene to route UI clicks.
            new GameObject("EventSystem").AddComponent<EventSystem>();

            // The canvas keeps its default overlay mode, so anchored positions near the
            // bottom-left corner act as screen pixels.
            var canvasGo = new GameObject("Canvas", typeof(RectTransform));
            canvasGo.AddComponent<Canvas>();
            Canvas = (RectTransform)canvasGo.transform;
            // The dialogue panel fills the canvas and holds the name and line texts that the tests
            // read.
            DialoguePanel = Stretch(Ui("Dialogue panel", Canvas, Vector2.zero, Vector2.zero)).gameObject;
            DialogueName = NewText("Name", DialoguePanel.transform);
            DialogueLine = NewText("Line", DialoguePanel.transform);
            DialoguePanel.AddComponent<DialoguePanelUI>().SetField("text", DialogueLine).SetField("nameText", DialogueName);
            var options = new GameObject("Options", typeof(RectTransform));
            options.transform.SetParent(Canvas, false);
            // The option prefab is a bare RectTransform; the dialogues these tests start have no
            // buttons.
            var host = new GameObject("Dialogue host").AddComponent<DialoguePanelHost>()
                .SetField("panelRoot", DialoguePanel).SetField("optionsContainer", options.transform)
                .SetField("optionButtonPrefab", EngineHost.NewPrefab("Option", typeof(RectTransform)));
            Dialogue = new GameObject("Dialogue").AddComponent<DialogueWindowRuntime>().SetField("defaultHost", host);

            // The notice canvas instantiates the prefab below under this stretched container, and
            // Notices reads its children.
            notices = Stretch(Ui("Notices", Canvas, Vector2.zero, Vector2.zero));
            var panel = EngineHost.NewPrefab("Notice", typeof(RectTransform), typeof(CanvasGroup));
            var icon = new GameObject("Icon", typeof(RectTransform));
            icon.transform.SetParent(panel.transform, false);
            icon.AddComponent<Image>();
            NewText("Title", panel.transform);
            NewText("Amount", panel.transform);
            // The same sprite instance is handed to the icons asset, so a test can check by
            // identity that the money notice shows it.
            MoneyIcon = Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f), 100f);
            notices.gameObject.AddComponent<AcquisitionNotificationCanvas>()
                .SetField("panelPrefab", panel.AddComponent<AcquisitionNotificationPanel>())
                .SetField("icons", ScriptableObject.CreateInstance<AcquisitionNotificationIcons>().SetField("moneyIcon", MoneyIcon));
        }

        /// <summary>The shop window on the canvas: one ink row, the tabs and the confirm button.</summary>
        public Shop AddShop(int dailyPacks, int pricePerPack, int cartMax = 999)
        {
            var shop = new Shop();
            // The shop view and the workshop view both fill the same root; the controller is given
            // both so the workshop tab can switch between them.
            RectTransform root = Stretch(Ui("Shop", Canvas, Vector2.zero, Vector2.zero));
            RectTransform shopView = Stretch(Ui("Shop view", root, Vector2.zero, Vector2.zero));
            shop.WorkshopView = Stretch(Ui("Workshop view", root, Vector2.zero, Vector2.zero));
            shop.Ink = NewInk("Синие чернила");
            // Minus, Plus, Confirm and the workshop tab sit at separate screen points so clicks on
            // their centres hit only one of them.
            shop.Minus = NewButton("Minus", shopView, new Vector2(100f, 200f));
            shop.Plus = NewButton("Plus", shopView, new Vector2(200f, 200f));
            shop.Quantity = NewText("Quantity", shopView);
            shop.Available = NewText("Available", shopView);
            shop.Confirm = NewButton("Confirm", shopView, new Vector2(300f, 100f));
            shop.ConfirmLabel = NewText("Label", shop.Confirm.transform);
            shop.WorkshopTab = NewButton("Workshop tab", root, new Vector2(500f, 100f));
            shop.CartTotal = NewText("Total", root);
            shop.Money = NewText("Money", root);
            // openDialogueOnEnable is false, so the opening line shows only when the door's
            // ShopOpenerInteraction opens the shop.
            shop.Controller = root.gameObject.AddComponent<ShopController>()
                .SetField("dialogueRuntime", Dialogue)
                .SetField("openingDialogue", NewLine("Чем могу помочь?"))
                .SetField("openDialogueOnEnable", false)
                .SetField("moneyText", shop.Money)
                .SetField("cartTotalText", shop.CartTotal)
                .SetField("confirmPurchaseButton", shop.Confirm)
                .SetField("workshopTabButton", shop.WorkshopTab)
                .SetField("shopViewRoot", shopView.gameObject)
                .SetField("workshopViewRoot", shop.WorkshopView.gameObject);
            // The ink row lives on the shop view itself and drives the quantity and stock texts
            // along with the plus and minus buttons.
            shopView.gameObject.AddComponent<ShopItemRow>()
                .SetField("ink", shop.Ink).SetField("pricePerPack", pricePerPack)
                .SetField("dailyShopStock", dailyPacks).SetField("maxCartQuantity", cartMax)
                .SetField("minusButton", shop.Minus).SetField("plusButton", shop.Plus)
                .SetField("quantityText", shop.Quantity).SetField("availableCountText", shop.Available);
            return shop;
        }

        /// <summary>The customer queue owner that keeps the day; the given visitors come on day 1.</summary>
        public CustomerManager AddDays(params Customer[] firstDayVisitors)
        {
            DayText = NewText("Day", Canvas);
            // With zero random visitors, only the scheduled story customers appear.
            var plan = ScriptableObject.CreateInstance<ShopVisitorGenerationConfig>()
                .SetField("baseRandomVisitors", 0).SetField("extraVisitorsPerReputationBracket", 0)
                .SetField("scheduledStoryCustomers", System.Array.ConvertAll(firstDayVisitors,
                    c => new ScheduledStoryCustomerEntry { Customer = c }));
            return new GameObject("Customers").AddComponent<CustomerManager>()
                .SetField("visitorGeneration", plan).SetField("timeText", DayText)
                .SetField("spritesRender", new CharacterSpritesRender());
        }

        /// <summary>
        /// The white starting colour lets hover tests tell the highlight apart, and the box
        /// collider gives the point something to hit.
        /// </summary>
        public SpriteRenderer AddSprite(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            SpriteRenderer sprite = go.AddComponent<SpriteRenderer>();
            sprite.color = Color.white;
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<Clickable2D>().SetField("highlightColor", Highlight);
            return sprite;
        }

        public Button AddTravelButton(CameraSceneId target, Vector2 screenPoint)
        {
            Button button = NewButton(target + " button", Canvas, screenPoint);
            button.gameObject.AddComponent<SceneChangeButton>().SetField("targetScene", target);
            return button;
        }

        /// <summary>
        /// Built through NewButton, so the image also carries a Button and catches clicks over its
        /// area.
        /// </summary>
        public Image AddUiImage(string name, Vector2 screenPoint, Vector2 size)
        {
            Image image = NewButton(name, Canvas, screenPoint).GetComponent<Image>();
            ((RectTransform)image.transform).sizeDelta = size;
            return image;
        }

        /// <summary>
        /// Presses for one frame and releases without running another, so callers run Frame to let
        /// the release and its effects be processed.
        /// </summary>
        public void ClickWorld(Vector3 worldPoint)
        {
            EngineHost.MoveMouse(Camera.WorldToScreenPoint(worldPoint));
            EngineHost.PressMouse();
            EngineHost.Frame();
            EngineHost.ReleaseMouse();
        }

        /// <summary>
        /// includeInactive is true, so panels that are still hidden or fading are listed too.
        /// </summary>
        public AcquisitionNotificationPanel[] Notices() =>
            notices.GetComponentsInChildren<AcquisitionNotificationPanel>(true);
    }

    private sealed class Shop
    {
        public ShopController Controller;
        public Ink Ink;
        public Button Plus, Minus, Confirm, WorkshopTab;
        public TMP_Text Quantity, Available, CartTotal, Money, ConfirmLabel;
        public RectTransform WorkshopView;
        /// <summary>
        /// Counts rows already added, so each new row's plus button sits 100 px above the previous
        /// one, starting at y 300.
        /// </summary>
        private int craftRows;

        public ShopInkCraftRow AddCraftRow(Resource resource, int perCraft, int cost, out Button plus, out TMP_Text quantity)
        {
            float y = 300f + 100f * craftRows++;
            RectTransform rowRoot = Stretch(Ui("Craft row", WorkshopView, Vector2.zero, Vector2.zero));
            plus = NewButton("Plus", rowRoot, new Vector2(200f, y));
            quantity = NewText("Quantity", rowRoot);
            return rowRoot.gameObject.AddComponent<ShopInkCraftRow>()
                .SetField("resultInk", NewInk("Зелёные чернила")).SetField("requiredResource", resource)
                .SetField("resourceAmountPerCraft", perCraft).SetField("craftCost", cost)
                .SetField("plusButton", plus).SetField("quantityText", quantity);
        }
    }

    /// <summary>
    /// Presses plus as many times as asked before confirming, so the caps tested above can still
    /// buy fewer packs.
    /// </summary>
    private static void BuyPacks(Shop shop, int packs)
    {
        for (int i = 0; i < packs; i++)
            EngineHost.ClickUI(Center(shop.Plus));
        EngineHost.ClickUI(Center(shop.Confirm));
    }

    /// <summary>
    /// Both anchors are at the parent's bottom-left, so with a full-screen parent the button's
    /// centre lands on the given screen point; its size is 80×40.
    /// </summary>
    private static Button NewButton(string name, Transform parent, Vector2 screenPoint)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = rect.anchorMax = Vector2.zero;
        rect.sizeDelta = new Vector2(80f, 40f);
        rect.anchoredPosition = screenPoint;
        go.AddComponent<Image>();
        return go.AddComponent<Button>();
    }

    /// <summary>
    /// raycastTarget is off so texts, such as the label under Confirm, never catch clicks meant for
    /// a button.
    /// </summary>
    private static TMP_Text NewText(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var text = go.AddComponent<TextMeshProUGUI>();
        text.raycastTarget = false;
        return text;
    }

    private static string Text(Component panel, string child) => panel.transform.Find(child).GetComponent<TMP_Text>().text;

    private static string[] Amounts(AcquisitionNotificationPanel[] panels) =>
        System.Array.ConvertAll(panels, p => Text(p, "Amount"));

    private static Ink NewInk(string inkName) =>
        ScriptableObject.CreateInstance<Ink>().SetField("inkName", inkName);

    private static SigilSymbol NewSymbol(int basePrice) =>
        ScriptableObject.CreateInstance<SigilSymbol>().SetField("basePrice", basePrice).SetField("sigilId", "rune");

    private static DialogueFrame NewLine(string text) =>
        ScriptableObject.CreateInstance<DialogueFrame>().SetField("text", text)
            .SetField("dialogueButtons", new List<DialogueButton>());

    /// <summary>
    /// Reads the private "triggers" set of the Animator through EngineHost.GetField.
    /// </summary>
    private static bool IsTriggerSet(Animator animator, string trigger) =>
        ((HashSet<string>)EngineHost.GetField(animator, "triggers")).Contains(trigger);
}

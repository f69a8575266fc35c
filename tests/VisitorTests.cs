/*
 * Tests how CustomerManager builds each day's visitor queue from a ShopVisitorGenerationConfig,
 * and how it shows the current visitor on the layer renderers or on the special display. Each test
 * resets EngineHost, builds its objects with chained SetField calls, then runs LoadScene and one
 * Frame before asserting. Results are read from the private todaysQueue list and from renderer
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static SceneKit;

public class VisitorTests
{
    /// <summary>
    /// The order matches the CharacterSprites properties in the first test, so the renderer at
    /// index 2 is the clothes layer and gets ClothesColor.
    /// </summary>
    static readonly string[] Layers =
        { "body", "arm", "clothes", "armCloth", "accessory", "legs", "eyes", "pupilsLeft", "pupilsRight" };

    static DialogueFrame NewFrame(string text) =>
        ScriptableObject.CreateInstance<DialogueFrame>()
            .SetField("text", text)
            .SetField("dialogueButtons", new List<DialogueButton>());

    static DialogueFrameSet NewSet(params DialogueFrame[] frames) =>
        ScriptableObject.CreateInstance<DialogueFrameSet>().SetField("dialogueFrames", frames.ToList());

    /// <summary>
    /// Bracket extras and cooldown default to zero, so a day gets exactly baseVisitors random
    /// guests unless a test overrides them. Each random guest is expected to be named "Guest".
    /// </summary>
    static ShopVisitorGenerationConfig NewConfig(int baseVisitors, DialogueFrameSet templateSet) =>
        ScriptableObject.CreateInstance<ShopVisitorGenerationConfig>()
            .SetField("baseRandomVisitors", baseVisitors)
            .SetField("extraVisitorsPerReputationBracket", 0)
            .SetField("randomDialogRecentCooldown", 0)
            .SetField("randomVisitorTemplate", ScriptableObject.CreateInstance<RandomCustomer>()
                .SetField("customerName", "Guest")
                .SetField("dialogueFrameSet", templateSet));

    // CustomerManager with its nine layer renderers, returned in CharacterSprites' layer order.
    static CustomerManager NewShop(ShopVisitorGenerationConfig config, out SpriteRenderer[] renderers)
    {
        var render = new CharacterSpritesRender();
        renderers = Layers.Select(layer =>
        {
            var renderer = new GameObject(layer).AddComponent<SpriteRenderer>();
            // Each name must match a renderer field on CharacterSpritesRender.
            render.SetField(layer, renderer);
            return renderer;
        }).ToArray();
        return new GameObject("Customers").AddComponent<CustomerManager>()
            .SetField("visitorGeneration", config)
            .SetField("spritesRender", render);
    }

    /// <summary>
    /// The cast requires todaysQueue to stay a List&lt;Customer&gt;.
    /// </summary>
    static List<Customer> Queue(CustomerManager manager) =>
        (List<Customer>)EngineHost.GetField(manager, "todaysQueue");

    [Fact]
    public void DayStartsWithTheConfiguredQueueAndTheFirstVisitorOnTheRenderers()
    {
        EngineHost.Reset();
        Sprite[] sprites = Layers.Select(_ => NewSprite()).ToArray();
        var look = new CharacterSprites
        {
            Body = sprites[0], Arm = sprites[1], Clothes = sprites[2], ArmCloth = sprites[3],
            Accessory = sprites[4], Legs = sprites[5], Eyes = sprites[6], PupilsLeft = sprites[7],
            PupilsRight = sprites[8], ClothesColor = Color.red
        };
        var early = ScriptableObject.CreateInstance<StoryCustomer>()
            .SetField("customerName", "Early").SetField("dialogueFrame", NewFrame("Hi"))
            .SetField("characterSprites", look);
        var late = ScriptableObject.CreateInstance<StoryCustomer>().SetField("customerName", "Late");
        // Of three entries, the DayIndex 1 entry is expected to stay out of day 0. The entry
        // without VisitAfterRandomVisitors goes ahead of the two random guests, and "late" follows
        // them, giving a queue of 4.
        var config = NewConfig(2, NewSet(NewFrame("A"), NewFrame("B")))
            .SetField("scheduledStoryCustomers", new List<ScheduledStoryCustomerEntry>
            {
                new() { DayIndex = 0, VisitAfterRandomVisitors = true, Customer = late },
                new() { DayIndex = 0, Customer = early },
                new() { DayIndex = 1, Customer = ScriptableObject.CreateInstance<StoryCustomer>() }
            });
        // The TextMeshProUGUI gets a RectTransform object to sit on.
        var dayText = new GameObject("Day", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        var manager = NewShop(config, out SpriteRenderer[] renderers).SetField("timeText", dayText);

        // The day's queue is only checked after the scene loads and one frame runs.
        EngineHost.LoadScene();
        EngineHost.Frame();

        List<Customer> queue = Queue(manager);
        Assert.Equal(4, queue.Count);
        Assert.Same(early, queue[0]);
        Assert.All(queue.Skip(1).Take(2), c => Assert.Equal("Guest", Assert.IsType<RuntimeRandomCustomer>(c).Name));
        Assert.Same(late, queue[3]);
        Assert.Same(early, manager.CurrentCustomer);
        // The first visitor's nine sprites should land on the renderers in layer order.
        Assert.Equal(sprites, renderers.Select(r => r.sprite));
        Assert.Equal(Color.red, renderers[2].color);
        // Day index 0 is shown as "1".
        Assert.Equal("1", dayText.text);
        // Sleep is expected to stay blocked while visitors remain.
        Assert.False(manager.CanSleepToday);
    }

    [Fact]
    public void SpecialVisitorLookFollowsTheDialogueFrame()
    {
        EngineHost.Reset();
        DialogueFrame start = NewFrame("Start"), angry = NewFrame("Angry");
        // Only Body is set, so each look is told apart by its body sprite.
        SpecialCharacterSprites calm = new() { Body = NewSprite() }, cross = new() { Body = NewSprite() };
        var special = ScriptableObject.CreateInstance<SpecialStoryCustomer>()
            .SetField("startDialogueFrame", start)
            .SetField("defaultAppearance", calm)
            .SetField("frameAppearances", new List<SpecialStoryCustomer.FrameAppearance>
                { new() { Frame = angry, Appearance = cross } });
        var bodyRenderer = new GameObject("SpecialBody").AddComponent<SpriteRenderer>();
        var display = new GameObject("Special").AddComponent<SpecialCharacterDisplay>()
            .SetField("bodyRenderer", bodyRenderer);
        var standardRoot = new GameObject("StandardRoot");
        // With zero random visitors and no template frame set, the queue holds only the special
        // visitor. Its entry's DayIndex defaults to 0.
        var config = NewConfig(0, null).SetField("scheduledStoryCustomers",
            new List<ScheduledStoryCustomerEntry> { new() { Customer = special } });
        var manager = NewShop(config, out _)
            .SetField("specialCharacterDisplay", display)
            .SetField("standardCustomerVisualRoot", standardRoot);

        EngineHost.LoadScene();
        EngineHost.Frame();

        // A special visitor should switch on its own display and hide the standard layered figure.
        Assert.True(display.gameObject.activeSelf);
        Assert.False(standardRoot.activeSelf);
        // The start frame has no entry in frameAppearances, so defaultAppearance is expected.
        Assert.Same(calm.Body, bodyRenderer.sprite);
        manager.NotifyDialogueFrameChanged(angry);
        Assert.Same(cross.Body, bodyRenderer.sprite);
        // Going back to a frame with no mapping should restore the default look.
        manager.NotifyDialogueFrameChanged(start);
        Assert.Same(calm.Body, bodyRenderer.sprite);
    }

    [Theory]
    [InlineData(250, 0, 0, 5)]   // two whole brackets: the half bracket is dropped
    [InlineData(25, 3, 7, 3)]    // day 7: two intervals passed
    [InlineData(250, 3, 4, 0)]   // quest-only day: no random visitors at all
    public void RandomVisitorCountFollowsReputationDaysAndQuestOnlyDays(int reputation, int everyNDays, int day, int expected)
    {
        EngineHost.Reset();
        // Created before LoadScene so the reputation is in place when the day is built.
        new GameObject("Currency").AddComponent<CurrencyManager>().SetField("globalReputation", reputation);
        var config = NewConfig(1, NewSet(NewFrame("A")))
            .SetField("reputationBracketSize", 100)
            .SetField("extraVisitorsPerReputationBracket", 2)
            .SetField("extraVisitorsEveryNDays", everyNDays)
            .SetField("bonusVisitorsPerInterval", 1)
            .SetField("questOnlyDayIndices", new List<int> { 4 });
        var manager = NewShop(config, out _);

        EngineHost.LoadScene();
        EngineHost.Frame();
        // The expected count is for the day jumped to, not day 0.
        manager.DebugJumpToDay(day);

        Assert.Equal(expected, Queue(manager).Count);
    }

    [Theory]
    [InlineData(1, "A")]   // both phases hold day 1: the first listed wins
    [InlineData(3, "B")]
    [InlineData(4, "Template")]
    public void RandomDialogueComesFromTheFirstPhaseHoldingTheDay(int day, string expectedText)
    {
        EngineHost.Reset();
        var config = NewConfig(1, NewSet(NewFrame("Template")))
            .SetField("dialogueFrameSetPhases", new List<DialogueFrameSetPhase>
            {
                new() { MinDayInclusive = 0, MaxDayInclusive = 9 },
                new() { MinDayInclusive = 0, MaxDayInclusive = 1, FrameSet = NewSet(NewFrame("A")) },
                new() { MinDayInclusive = 1, MaxDayInclusive = 3, FrameSet = NewSet(NewFrame("B")) }
            });
        var manager = NewShop(config, out _);

        EngineHost.LoadScene();
        EngineHost.Frame();
        manager.DebugJumpToDay(day);

        // With one random visitor and no story customers, the queue must hold exactly one entry.
        var visitor = Assert.IsType<RuntimeRandomCustomer>(Assert.Single(Queue(manager)));
        Assert.Equal(expectedText, visitor.DialogueFrame.Text);
    }

    [Fact]
    public void RecentCooldownKeepsARandomDialogueFromRepeatingAtOnce()
    {
        EngineHost.Reset();
        // With two frames and a cooldown of 1, the eight dialogues should alternate between A and
        // B.
        var config = NewConfig(8, NewSet(NewFrame("A"), NewFrame("B")))
            .SetField("randomDialogRecentCooldown", 1);
        var manager = NewShop(config, out _);

        EngineHost.LoadScene();
        EngineHost.Frame();

        var texts = Queue(manager).Cast<RuntimeRandomCustomer>().Select(c => c.DialogueFrame.Text).ToList();
        Assert.Equal(8, texts.Count);
        // Only neighbours are compared, since a cooldown of 1 blocks just the last frame used.
        for (int i = 1; i < texts.Count; i++)
            Assert.NotEqual(texts[i - 1], texts[i]);
    }
}

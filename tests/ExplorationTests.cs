/*
 * Drives the forest exploration loop through a hand-built scene. NewForest wires the currency,
 * customer, event, adventure and level components and a dialogue window, then runs one frame so
 * that the first day's queue already exists. Tests read that queue by reflection with Queue, click
 * the entry and option buttons as a player would, and call Sleep to move to the next day.
 * Generation rules (story order, random picks, day, reputation, phase and repeat limits,
 * requirements) are checked on the queue alone. Play checks follow the panel text, HUD labels,
 * character layers and camera scene after each click. Each test calls EngineHost.Reset before
 * building its scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneKit;

public class ExplorationTests
{
    /// <summary>
    /// Screen point of the forest entry button. NewForest places the button at this point minus
    /// (960, 540), the canvas-centred offset that SceneKit.Ui takes, so the click in EnterForest
    /// lands on it.
    /// </summary>
    static readonly Vector2 ForestEntry = new Vector2(100f, 1000f);

    /// <summary>
    /// Handles a test needs after NewForest returns: the adventure manager, the dialogue panel with
    /// its line text and option container, the three HUD labels, and both appearance views (nine
    /// layer renderers under LayeredRoot, one Image for special characters).
    /// </summary>
    class Forest
    {
        public AdventureManager Adventure;
        public GameObject Panel;
        public TMP_Text Line, Money, Reputation, Day;
        public RectTransform Options;
        public SpriteRenderer[] Layers;
        public GameObject LayeredRoot;
        public Image Single;
    }

    // An event whose dialogue is its name with one option that ends it.
    static GameEvent Event(string name, DialogueFrame line = null, EventSpriteSet look = null) =>
        Asset<GameEvent>(name).SetField("dialogueFrame", line ?? Line(name, Option("Done")))
            .SetField("eventSpriteSet", look);

    /// <summary>
    /// The chain is named after its entry event. members lists the chain's other events, as Meet's
    /// chain lists Follow, the target of its jump.
    /// </summary>
    static EventChain Chain(GameEvent entry, params ScriptableObject[] members) =>
        Asset<EventChain>(entry.name).SetField("entryEvent", entry).SetField("members", members.ToList());

    /// <summary>
    /// DayIndex counts from 0, and the day label reads 1 on day 0. A lower QueuePriority is queued
    /// first, and VisitAfterRandomEvents puts the chain after the day's random picks.
    /// </summary>
    static ScheduledStoryEventChainEntry Story(int day, GameEvent entry, int priority = 0, bool afterRandom = false) =>
        new ScheduledStoryEventChainEntry { DayIndex = day, Chain = Chain(entry), QueuePriority = priority, VisitAfterRandomEvents = afterRandom };

    /// <summary>
    /// baseRandomEventsPerDay is the number of picks each day asks for. Fewer are queued when too
    /// few chains qualify: the requirement test asks for 2 and gets 1, and the zero-weight test
    /// asks for 5 and gets 3.
    /// </summary>
    static AdventureEventGenerationConfig Config(int randomPerDay, IEnumerable<EventChain> random, params ScheduledStoryEventChainEntry[] story) =>
        Asset<AdventureEventGenerationConfig>("Generation").SetField("baseRandomEventsPerDay", randomPerDay)
            .SetField("randomEventSet", Asset<RandomEventSet>("Pool").SetField("chains", random.ToList()))
            .SetField("scheduledStoryEventChains", story.ToList());

    // The shop's day cycle (no visitors, so the bed always works), money 100 and reputation as
    // given, the camera in the forest, and the exploration window: dialogue panel with its option
    // buttons, HUD labels, the appearance view and the forest entry button wired to OpenDialogue.
    static Forest NewForest(AdventureEventGenerationConfig config, int reputation = 100, GameEvent hub = null,
        GameEvent dayOver = null, GameEvent repeatEntry = null)
    {
        var f = new Forest();
        // Clicks sent by EngineHost.ClickUI reach the buttons through this EventSystem.
        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("Currency").AddComponent<CurrencyManager>().SetField("money", 100).SetField("globalReputation", reputation);
        new GameObject("Customers").AddComponent<CustomerManager>().SetField("spritesRender", new CharacterSpritesRender())
            .SetField("visitorGeneration", Asset<ShopVisitorGenerationConfig>("Visitors").SetField("baseRandomVisitors", 0)
                .SetField("extraVisitorsPerReputationBracket", 0));
        // The event manager builds each day's queue from config, and AdventureManager reads it
        // through eventManager.
        var events = new GameObject("Events").AddComponent<EventManager>().SetField("generationConfig", config);

        // These are the camera scenes the tests move between: ForestStreet1 is the exit scene,
        // ForestStreet2 a leave frame's target and SaleRoom the defeat scene.
        Rooms(0f, CameraSceneId.ForestInside, CameraSceneId.ForestStreet1, CameraSceneId.ForestStreet2, CameraSceneId.SaleRoom);

        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        DialogueWindowRuntime runtime = DialogueWindow(canvas, out f.Panel, out f.Line, out f.Options);

        f.Money = Ui("Money", canvas, new Vector2(-700f, 500f), new Vector2(300f, 40f), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        f.Reputation = Ui("Reputation", canvas, new Vector2(-400f, 500f), new Vector2(300f, 40f), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        f.Day = Ui("Day", canvas, new Vector2(-100f, 500f), new Vector2(300f, 40f), typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        // The labels lie on the canvas, so they stop taking raycasts and cannot swallow clicks
        // meant for buttons under them.
        foreach (TMP_Text hud in new[] { f.Money, f.Reputation, f.Day })
            hud.raycastTarget = false;

        var render = new CharacterSpritesRender();
        f.LayeredRoot = new GameObject("Character");
        // The layer order matches FixedLook's sprite order, so LayerSprites can be compared
        // element by element with the fixed character's sprites.
        f.Layers = new[] { "body", "arm", "clothes", "armCloth", "accessory", "legs", "eyes", "pupilsLeft", "pupilsRight" }
            .Select(layer =>
            {
                var renderer = new GameObject(layer).AddComponent<SpriteRenderer>();
                renderer.transform.SetParent(f.LayeredRoot.transform, false);
                // Each renderer goes into the CharacterSpritesRender field of the same name, which
                // the appearance slot then fills.
                render.SetField(layer, renderer);
                return renderer;
            }).ToArray();
        f.Single = Ui("Special", canvas, new Vector2(500f, 200f), new Vector2(200f, 300f), typeof(Image)).GetComponent<Image>();
        f.Single.raycastTarget = false;
        // One slot holds both views. The tests expect the single Image disabled while the layered
        // root is active, and the reverse for a special look.
        var view = new GameObject("Appearance").AddComponent<ExplorationAppearanceView>().SetField("eventSlot",
            new ExplorationAppearanceSlot().SetField("singleImage", f.Single).SetField("layeredVisualRoot", f.LayeredRoot)
                .SetField("layeredRender", render));

        var eventPanel = new GameObject("EventPanel");
        // betweenEventsEvent, dayExhaustedEvent and repeatEntrySameDayEvent stay null unless a
        // test passes hub, dayOver or repeatEntry. With no hub, one event follows the next
        // directly.
        f.Adventure = new GameObject("Adventure").AddComponent<AdventureManager>()
            .SetField("eventManager", events).SetField("dialogueRuntime", runtime).SetField("explorationAppearance", view)
            .SetField("eventPanelRoot", eventPanel).SetField("betweenEventsEvent", hub).SetField("dayExhaustedEvent", dayOver)
            .SetField("repeatEntrySameDayEvent", repeatEntry).SetField("moneyText", f.Money).SetField("reputationText", f.Reputation)
            .SetField("dayText", f.Day).SetField("exitScene", CameraSceneId.ForestStreet1).SetField("defeatScene", CameraSceneId.SaleRoom);
        // The level is linked to the adventure manager so that a new day also prepares the forest.
        // PhysicalObjects is given an empty list.
        new GameObject("Level").AddComponent<LevelController>().SetField("sleepPanel", new GameObject("Sleep"))
            .SetField("adventureManager", f.Adventure).PhysicalObjects = new List<GameObject>();
        // The entry button calls OpenDialogue, the same call the encounter test makes directly.
        Ui("ForestEntry", canvas, ForestEntry - new Vector2(960f, 540f), new Vector2(100f, 100f), typeof(Image), typeof(Button))
            .GetComponent<Button>().onClick.AddListener(f.Adventure.OpenDialogue);

        // After loading and one frame, day 0's queue is already built, so tests can read Queue(f)
        // before entering the forest.
        EngineHost.LoadScene();
        EngineHost.Frame();
        return f;
    }

    /// <summary>
    /// Nine fresh sprites in the layer order of Forest.Layers; sprites hands them back for
    /// comparison with what the renderers show.
    /// </summary>
    static EventSpriteSet FixedLook(out Sprite[] sprites)
    {
        Sprite[] s = sprites = Enumerable.Range(0, 9).Select(_ => NewSprite()).ToArray();
        return Asset<EventSpriteSet>("Fixed").SetField("fixedCharacter", new CharacterSprites
        {
            Body = s[0], Arm = s[1], Clothes = s[2], ArmCloth = s[3], Accessory = s[4], Legs = s[5], Eyes = s[6],
            PupilsLeft = s[7], PupilsRight = s[8]
        });
    }

    /// <summary>
    /// In special mode the event shows one body sprite in the single Image instead of layered
    /// parts.
    /// </summary>
    static EventSpriteSet SpecialLook(Sprite body) =>
        Asset<EventSpriteSet>("Special").SetField("mode", EventAppearanceMode.Special)
            .SetField("singleSpriteAppearance", new SpecialCharacterSprites { Body = body });

    // A random visitor template with ten sprites on each of its nine layers.
    static EventSpriteSet RandomLook()
    {
        var template = Asset<RandomCustomer>("Stranger");
        foreach (string layer in new[] { "body", "arm", "clothes", "armCloth", "accessory", "legs", "eyes", "pupilsLeft", "pupilsRight" })
            template.SetField(layer, new RandomCustomer.LayerPool { Sprites = Enumerable.Range(0, 10).Select(_ => NewSprite()).ToList() });
        return Asset<EventSpriteSet>("Random").SetField("randomTemplate", template);
    }

    /// <summary>
    /// The current sprite of each renderer, in Forest.Layers order.
    /// </summary>
    static Sprite[] LayerSprites(Forest f) => f.Layers.Select(r => r.sprite).ToArray();

    /// <summary>
    /// Copies the adventure manager's private queue of events still to come, so tests can inspect
    /// or extend the list without changing the game state.
    /// </summary>
    static List<GameEvent> Queue(Forest f) => ((Queue<GameEvent>)EngineHost.GetField(f.Adventure, "currentEvents")).ToList();

    static string Names(IEnumerable<GameEvent> events) => string.Join(",", events.Select(e => e.name));

    // The bed: the next day begins after the three-second sleep.
    static void Sleep()
    {
        CustomerManager.Instance.TrySleep();
        // Runs a tenth of a second past the three seconds so that the sleep timer has run out.
        EngineHost.RunSeconds(3.1f);
    }

    /// <summary>
    /// Returns null while the dialogue panel is hidden, so Assert.Null(Shown(f)) checks that the
    /// forest is closed.
    /// </summary>
    static string Shown(Forest f) => f.Panel.activeSelf ? f.Line.text : null;

    /// <summary>
    /// Fails the test if the click hits no UI element.
    /// </summary>
    static void EnterForest() => Assert.True(EngineHost.ClickUI(ForestEntry));

    // Clicks the option button that reads the label.
    static void Choose(Forest f, string label)
    {
        // Each child of Options is one option button, labelled by its first TMP_Text.
        foreach (Transform option in f.Options)
        {
            if (option.GetComponentInChildren<TMP_Text>().text != label)
                continue;
            Assert.True(EngineHost.ClickUI(Center(option)));
            // One frame lets the click's result (next line, closed panel or scene change) appear.
            EngineHost.Frame();
            return;
        }

        // The message names the missing label and the line on screen, which is empty when the
        // panel is closed.
        Assert.Fail("no option " + label + " under " + Shown(f));
    }

    [Fact]
    public void EachDayQueuesStoryChainsRandomPicksAndLateChains()
    {
        EngineHost.Reset();
        // There are three random chains and two picks a day, so each day queues two different
        // chains out of the three.
        GameEvent[] pool = { Event("R1"), Event("R2"), Event("R3") };
        // The entries are listed as Late, Second, First. The queue is expected as First (priority
        // 0), Second (priority 1), the two picks, then Late, which waits for the random picks:
        // five events.
        var f = NewForest(Config(2, pool.Select(e => Chain(e)),
            Story(0, Event("Late"), afterRandom: true), Story(0, Event("Second"), 1), Story(0, Event("First")), Story(1, Event("Next day"))));

        List<GameEvent> day1 = Queue(f);
        Assert.Equal(5, day1.Count);
        Assert.Equal("First,Second", Names(day1.Take(2)));
        // Intersect drops duplicates, so a count of 2 means two different pool events.
        Assert.Equal(2, day1.Skip(2).Take(2).Intersect(pool).Count());
        Assert.Equal("Late", day1[4].name);

        Sleep();
        // One sleep moves from day index 0 to 1, which the label shows as day 2.
        Assert.Equal("День: 2", f.Day.text);
        List<GameEvent> day2 = Queue(f);
        Assert.Equal("Next day", day2[0].name);
        Assert.Equal(2, day2.Skip(1).Intersect(pool).Count());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheForestPlaysTheDaysEventsWithRewardsAndExitsToTheStreet()
    {
        EngineHost.Reset();
        // Feeding the wolf adds 50 money and 5 reputation, so 100 becomes 150 and 100 becomes 105.
        var reward = Asset<RewardFrame>("Reward").SetField("money", 50).SetField("reputation", 5);
        var wolf = Event("Wolf", Line("A wolf blocks the path.", Option("Feed it", reward)));
        var mushrooms = Event("Mushrooms", Line("Mushrooms grow here.",
            Option("Go home", Asset<AdventureExitExplorationFrame>("Exit"))));
        // The hub appears between events. Its Continue frame moves on to the next queued event,
        // here the single random pick Mushrooms.
        var hub = Event("Hub", Line("The path forks.", Option("Go on", Asset<AdventureContinueExplorationFrame>("Continue"))));
        // Wolf is day 0's story chain and Mushrooms the only random chain, so the queue is Wolf,
        // then Mushrooms.
        var f = NewForest(Config(1, new[] { Chain(mushrooms) }, Story(0, wolf)), hub: hub);
        Assert.Equal("Деньги: 100", f.Money.text);
        Assert.Equal("Репутация: 100", f.Reputation.text);
        Assert.Equal("День: 1", f.Day.text);
        Assert.Null(Shown(f));

        EnterForest();
        Assert.Equal("A wolf blocks the path.", Shown(f));
        Choose(f, "Feed it");
        Assert.Equal("Деньги: 150", f.Money.text);
        Assert.Equal("Репутация: 105", f.Reputation.text);
        Assert.Equal("The path forks.", Shown(f));
        Choose(f, "Go on");
        Assert.Equal("Mushrooms grow here.", Shown(f));
        Choose(f, "Go home");
        // The exit frame closes the panel and moves the camera to the exitScene, ForestStreet1.
        Assert.Null(Shown(f));
        Assert.Equal(CameraSceneId.ForestStreet1, CameraSceneController.Instance.ActiveScene);

        // The day's forest is spent: entering again shows nothing.
        EnterForest();
        // No repeatEntry event was given, so the second entry opens no panel at all.
        Assert.Null(Shown(f));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void EachEventShowsItsFixedSpecialOrChainWideRandomCharacter()
    {
        EngineHost.Reset();
        Sprite beast = NewSprite();
        EventSpriteSet stranger = RandomLook();
        var follow = Event("Follow", Line("The stranger waves you on."), stranger);
        var meet = Event("Meet", Line("A stranger.", Option("Follow", Asset<AdventureJumpToEventFrame>("Jump")
            .SetField("targetEvent", follow))), stranger);
        // There are no random picks. Hermit (priority 0), Beast (1) and the Meet chain (2, default
        // day 0) play in that order.
        var f = NewForest(Config(0, new EventChain[0], Story(0, Event("Hermit", null, FixedLook(out Sprite[] hermit))),
            Story(0, Event("Beast", null, SpecialLook(beast)), 1),
            new ScheduledStoryEventChainEntry { Chain = Chain(meet, follow), QueuePriority = 2 }));

        EnterForest();
        // With the fixed look, each renderer shows the matching sprite of the nine.
        Assert.Equal(hermit, LayerSprites(f));
        Assert.True(f.LayeredRoot.activeSelf);
        Assert.False(f.Single.enabled);

        Choose(f, "Done");
        // Beast has no line of its own, so its text is its name.
        Assert.Equal("Beast", Shown(f));
        Assert.True(f.Single.enabled);
        Assert.Same(beast, f.Single.sprite);
        Assert.False(f.LayeredRoot.activeSelf);
        // Switching to the special look clears every layer sprite left by Hermit.
        Assert.All(f.Layers, r => Assert.Null(r.sprite));

        Choose(f, "Done");
        Sprite[] met = LayerSprites(f);
        // The random look fills all nine layers from the template's pools.
        Assert.All(met, Assert.NotNull);
        Assert.True(f.LayeredRoot.activeSelf && !f.Single.enabled);
        Choose(f, "Follow");
        Assert.Equal("The stranger waves you on.", Shown(f));
        // Follow is reached by a jump within Meet's chain, so it keeps the character Meet rolled.
        Assert.Equal(met, LayerSprites(f));
        Assert.Empty(EngineHost.Exceptions);
    }

    // The days (of 0..3) on which the event is queued, its chain alone in the random pool.
    static string DaysOffered(GameEvent gameEvent, int reputation = 100, Action<Forest, int> eachDay = null)
    {
        // One pick a day from a pool holding only this event's chain, so the result shows on which
        // days the event qualified.
        var f = NewForest(Config(1, new[] { Chain(gameEvent) }), reputation);
        string days = "";
        for (int day = 0; day < 4; day++)
        {
            // Day 0 is ready after NewForest; each later day follows one sleep.
            if (day > 0)
                Sleep();
            // Day indices are appended as digits, so days 0 to 3 give at most "0123".
            if (Queue(f).Contains(gameEvent))
                days += day;
            eachDay?.Invoke(f, day);
        }

        Assert.Empty(EngineHost.Exceptions);
        return days;
    }

    /// <summary>
    /// Row 1: days 1 to 2 give "12", with both ends included. Reputation 100 lies under 150 and 301
    /// over 300, so those rows never offer the event. Exactly 150 is inside, so that row offers it
    /// every day.
    /// </summary>
    [Theory]
    [InlineData(1, 2, -99999, 99999, 100, "12")]
    [InlineData(0, 99999, 150, 300, 100, "")]
    [InlineData(0, 99999, 150, 300, 150, "0123")]
    [InlineData(0, 99999, 150, 300, 301, "")]
    public void EventsComeOnlyWithinTheirDayAndReputationRanges(int minDay, int maxDay, int minRep, int maxRep, int reputation, string days)
    {
        EngineHost.Reset();
        var gameEvent = Event("Fox").SetField("minDay", minDay).SetField("maxDay", maxDay)
            .SetField("minReputation", minRep).SetField("maxReputation", maxRep);
        Assert.Equal(days, DaysOffered(gameEvent, reputation));
    }

    /// <summary>
    /// With delay 1 the event returns each day. With delay 2, a day-0 pick is barred on day 1 and
    /// back on day 2, giving "02". These tests never enter the forest, so being queued is enough to
    /// start the delay.
    /// </summary>
    [Theory]
    [InlineData(1, "0123")]
    [InlineData(2, "02")]
    public void ARepeatDelayKeepsAShownEventAwayForThatManyDays(int delay, string days)
    {
        EngineHost.Reset();
        Assert.Equal(days, DaysOffered(Event("Owl").SetField("repeatDelay", delay)));
    }

    [Fact]
    public void StoryEventsEndedByContinueOrDefeatCountAsFinished()
    {
        EngineHost.Reset();
        var hermit = Event("Hermit", Line("A hermit nods.", Option("Go on", Asset<AdventureContinueExplorationFrame>("Continue"))));
        var bandit = Event("Bandit", Line("A bandit!", Option("Fight", Asset<AdventureDefeatFrame>("Defeat"))));
        // Gift needs Hermit finished, and Rival is barred once Hermit is finished. Both make up
        // the random pool, with two picks a day.
        var gift = Event("Gift").SetField("requiredEvents", new List<GameEvent> { hermit });
        var rival = Event("Rival").SetField("blockedEvents", new List<GameEvent> { hermit });
        var f = NewForest(Config(2, new[] { Chain(gift), Chain(rival) },
            Story(0, hermit), Story(0, bandit, 1), Story(1, hermit), Story(1, bandit)));
        // Day 0 holds Hermit and Bandit by priority, then Rival, the only pick that qualifies
        // while Gift's requirement is unmet.
        Assert.Equal("Hermit,Bandit,Rival", Names(Queue(f)));

        EnterForest();
        Choose(f, "Go on");
        // Bandit's Defeat frame sends the camera to the defeatScene, SaleRoom.
        Choose(f, "Fight");
        Assert.Equal(CameraSceneId.SaleRoom, CameraSceneController.Instance.ActiveScene);
        Sleep();
        // On day 1, Hermit (ended by Continue) and Bandit (ended by Defeat) count as finished and
        // are not scheduled again. Rival is now barred and Gift allowed, leaving one event.
        Assert.Equal("Gift", Names(Queue(f)));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void RandomPicksNeverRepeatInADayLeaveZeroWeightsLastAndSkipQuestOnlyDays()
    {
        EngineHost.Reset();
        GameEvent[] weighted = { Event("Deer"), Event("Crow") };
        // Weight 0 keeps Moth in the pool but places it after the weighted picks.
        var unweighted = Event("Moth").SetField("weight", 0);
        var story = Event("Witch");
        // Witch is both day 0's story chain and a pool chain. Five picks are asked for, but a day
        // never repeats an event, so only Deer, Crow and Moth can come and day 0 holds four
        // events.
        var config = Config(5, weighted.Select(e => Chain(e)).Append(Chain(unweighted)).Append(Chain(story)), Story(0, story), Story(1, Event("Quest")))
            .SetField("questOnlyDayIndices", new List<int> { 1 });
        var f = NewForest(config);

        List<GameEvent> day1 = Queue(f);
        Assert.Equal(4, day1.Count);
        Assert.Same(story, day1[0]);
        Assert.Equal(weighted.OrderBy(e => e.name), day1.Skip(1).Take(2).OrderBy(e => e.name));
        Assert.Same(unweighted, day1[3]);
        Sleep();
        Assert.Equal("Quest", Names(Queue(f)));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void DayRangePhasesSwapTheRandomPool()
    {
        EngineHost.Reset();
        var night = Asset<RandomEventSet>("Night").SetField("chains", new List<EventChain> { Chain(Event("Bat")) });
        // The phase covers day indices 1 and 2 inclusive and swaps the Fox pool for the Night set.
        // Days 0 and 3 use the base pool.
        var f = NewForest(Config(1, new[] { Chain(Event("Fox")) }).SetField("randomEventSetPhases",
            new List<RandomEventSetPhase> { new RandomEventSetPhase { MinDayInclusive = 1, MaxDayInclusive = 2, EventSet = night } }));
        string days = Names(Queue(f));
        for (int day = 1; day < 4; day++)
        {
            Sleep();
            days += "," + Names(Queue(f));
        }

        Assert.Equal("Fox,Bat,Bat,Fox", days);
    }

    [Theory]
    [InlineData(true, "Quest")]
    [InlineData(false, "Quest,Quest")]
    public void AFinishedStoryChainIsNotScheduledAgain(bool finishIt, string queuedOverTwoDays)
    {
        EngineHost.Reset();
        var quest = Event("Quest");
        // The same event is scheduled on days 0 and 1 as two story entries.
        var f = NewForest(Config(0, new EventChain[0], Story(0, quest), Story(1, quest)));
        var queued = Queue(f);
        if (finishIt)
        {
            EnterForest();
            // Finishing Quest on day 0 keeps it out of day 1's queue. Left unfinished, it is
            // queued again.
            Choose(f, "Done");
        }

        Sleep();
        queued.AddRange(Queue(f));
        Assert.Equal(queuedOverTwoDays, Names(queued));
    }

    [Theory]
    [InlineData("exit", CameraSceneId.ForestStreet1)]
    [InlineData("leave", CameraSceneId.ForestStreet2)]
    [InlineData("defeat", CameraSceneId.SaleRoom)]
    public void EndingFramesLeaveTheForestAndReentryThatDayShowsTheRepeatDialogue(string ending, CameraSceneId scene)
    {
        EngineHost.Reset();
        // Each ending leaves to its own scene: exit to the exitScene, leave to its targetScene,
        // defeat to the defeatScene.
        Frame frame = ending == "exit" ? Asset<AdventureExitExplorationFrame>("Exit")
            : ending == "leave" ? Asset<AdventureLeaveForestFrame>("Leave").SetField("targetScene", CameraSceneId.ForestStreet2)
            : Asset<AdventureDefeatFrame>("Defeat");
        // Day 0 holds only Bear, and day 1 brings Wolf, which later shows the forest open again.
        var f = NewForest(Config(0, new EventChain[0], Story(0, Event("Bear", Line("A bear!", Option("Run", frame)))), Story(1, Event("Wolf"))),
            repeatEntry: Event("Again", Line("You were here today.", Option("OK"))));

        EnterForest();
        Choose(f, "Run");
        Assert.Null(Shown(f));
        Assert.Equal(scene, CameraSceneController.Instance.ActiveScene);

        EnterForest();
        // A second entry on the same day shows the repeat dialogue instead of any event.
        Assert.Equal("You were here today.", Shown(f));
        Choose(f, "OK");
        Assert.Null(Shown(f));
        // Ending the repeat dialogue goes to the exitScene, whatever ending came before.
        Assert.Equal(CameraSceneId.ForestStreet1, CameraSceneController.Instance.ActiveScene);

        // A new day that the level does not prepare (no adventure manager on it) opens the forest again.
        LevelController.Instance.SetField("adventureManager", null);
        Sleep();
        EnterForest();
        Assert.Equal("Wolf", Shown(f));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AJumpTakesItsTargetOutOfTheQueueAndAnEmptyQueueEndsTheDayWithoutTheHub()
    {
        EngineHost.Reset();
        var tracks = Event("Tracks");
        var boar = Event("Boar", Line("A boar runs off.", Option("Chase", Asset<AdventureJumpToEventFrame>("Jump").SetField("targetEvent", tracks))));
        var hub = Event("Hub", Line("The path forks.", Option("Go on", Asset<AdventureContinueExplorationFrame>("Continue"))));
        // Boar (priority 0) comes before Tracks (1). The Dusk event is shown instead of the hub
        // once nothing is left.
        var f = NewForest(Config(0, new EventChain[0], Story(0, boar), Story(0, tracks, 1)), hub: hub,
            dayOver: Event("Dusk", Line("Night falls.", Option("Home"))));

        EnterForest();
        Choose(f, "Chase");
        // The jump showed Tracks at once and took it out of the queue.
        Assert.Equal("Tracks", Shown(f));
        Choose(f, "Done");
        // The queue is empty after Tracks, so the day-over dialogue comes instead of the hub's
        // line.
        Assert.Equal("Night falls.", Shown(f));
        Choose(f, "Home");
        Assert.Null(Shown(f));
        Assert.Equal(CameraSceneId.ForestStreet1, CameraSceneController.Instance.ActiveScene);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Theory]
    [InlineData(true, true)]     // reached by a jump inside the chain: the same character
    [InlineData(false, false)]   // the next chain rolls a new one
    public void ARandomCharacterStaysForItsChainOnly(bool jump, bool sameCharacter)
    {
        EngineHost.Reset();
        EventSpriteSet look = RandomLook();
        var second = Event("Second", Line("Again.", Option("Done")), look);
        var first = Event("First", Line("Hello.", jump ? Option("On", Asset<AdventureJumpToEventFrame>("Jump").SetField("targetEvent", second))
            : Option("On")), look);
        // One chain holds First and Second. In the case without a jump, Second also comes as its
        // own chain at priority 1, played after First.
        var chains = new[] { new ScheduledStoryEventChainEntry { Chain = Chain(first, second) } };
        var f = NewForest(Config(0, new EventChain[0], jump ? chains : chains.Append(Story(0, second, 1)).ToArray()));

        EnterForest();
        Sprite[] met = LayerSprites(f);
        Choose(f, "On");
        Assert.Equal("Again.", Shown(f));
        // The layer sprites are compared with those rolled for First.
        Assert.Equal(sameCharacter, met.SequenceEqual(LayerSprites(f)));
    }
}

/*
 * Builds each day's ordered event queue and tracks progress. Awake caches the story events, the
 * random chain pool and an event-to-chain map built from the generation config.
 * GenerateEventsForToday reads the shop day and appends available story chains scheduled before
 * random events, then weighted random picks unless the day is story-only, then the late story
 * chains. It then stamps each queued event with today as its last shown day. CompleteEvent and
 * CompleteChain record progress in state, which later generations consult for dependencies,
 * once-only story events and repeat delays.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventManager : MonoBehaviour
{
    [SerializeField]
    private AdventureEventGenerationConfig generationConfig;
    /// <summary>
    /// Read only when no config is set, as the random count, floored at zero.
    /// </summary>
    [Tooltip("Используется, если Generation Config не задан.")]
    [SerializeField]
    private int legacyEventsPerDay = 3;
    /// <summary>
    /// Progress that the availability checks read; GenerateEventsForToday and the two Complete
    /// methods write to it.
    /// </summary>
    public EventState state = new EventState();

    private HashSet<GameEvent> storyEvents;
    private HashSet<EventChain> randomPoolChains;
    /// <summary>
    /// Each event maps to the first chain that registers it: story chains in config order, then
    /// random chains.
    /// </summary>
    private Dictionary<GameEvent, EventChain> eventToChain;

    /// <summary>
    /// Caches are built only here, so they reflect the config as it was at Awake.
    /// </summary>
    private void Awake()
    {
        RebuildCaches();
    }

    private void RebuildCaches()
    {
        if (generationConfig != null)
        {
            storyEvents = generationConfig.BuildStoryEventSet();
            randomPoolChains = generationConfig.BuildRandomChainSet();
        }
        else
        {
            storyEvents = new HashSet<GameEvent>();
            randomPoolChains = new HashSet<EventChain>();
        }

        // Must run after both pools are assigned, because the map walks randomPoolChains.
        eventToChain = BuildEventToChainMap();
    }

    /// <summary>
    /// Returns false for a null event or before the map has been built.
    /// </summary>
    public bool TryGetChainForEvent(GameEvent gameEvent, out EventChain chain)
    {
        if (gameEvent == null || eventToChain == null)
        {
            chain = null;
            return false;
        }

        return eventToChain.TryGetValue(gameEvent, out chain);
    }

    private Dictionary<GameEvent, EventChain> BuildEventToChainMap()
    {
        Dictionary<GameEvent, EventChain> map = new();
        if (generationConfig?.ScheduledStoryEventChains != null)
        {
            foreach (ScheduledStoryEventChainEntry entry in generationConfig.ScheduledStoryEventChains)
            {
                RegisterChainEvents(map, entry.Chain);
            }
        }

        foreach (EventChain chain in randomPoolChains)
        {
            RegisterChainEvents(map, chain);
        }

        return map;
    }

    private static void RegisterChainEvents(Dictionary<GameEvent, EventChain> map, EventChain chain)
    {
        if (chain == null)
        {
            return;
        }

        foreach (GameEvent gameEvent in chain.EnumerateGameEvents())
        {
            // ContainsKey keeps the first registration, so an event shared by a story chain and a
            // random chain resolves to the story chain.
            if (gameEvent != null && !map.ContainsKey(gameEvent))
            {
                map[gameEvent] = chain;
            }
        }
    }

    public List<GameEvent> GenerateEventsForToday()
    {
        int day = ResolveShopDay();
        state.currentDay = day;

        List<GameEvent> result = new List<GameEvent>();

        // Order matters: early story chains go first so that random selection can exclude their
        // entry events, then late story chains are appended after the random picks.
        AppendConfigScheduledChains(result, day, false);

        // Without a config, no day counts as story-only.
        if (generationConfig == null || !generationConfig.IsQuestOnlyDay(day))
        {
            AppendRandomEvents(result, day);
        }

        AppendConfigScheduledChains(result, day, true);

        // Stamping every queued event, story ones included, makes each RepeatDelay count from
        // today.
        foreach (GameEvent gameEvent in result)
        {
            if (gameEvent != null)
            {
                state.lastShownDay[gameEvent] = day;
            }
        }

        return result;
    }

    /// <summary>
    /// Entries for this day and position are sorted by QueuePriority with ties broken by chain
    /// asset name, so the order is stable. Chains that are completed or whose entry event is
    /// unavailable are skipped, and only each chain's entry event is queued.
    /// </summary>
    private void AppendConfigScheduledChains(List<GameEvent> result, int day, bool afterRandom)
    {
        if (generationConfig?.ScheduledStoryEventChains == null)
        {
            return;
        }

        foreach (ScheduledStoryEventChainEntry entry in generationConfig.ScheduledStoryEventChains
            .Where(e => e.Chain != null && e.DayIndex == day && e.VisitAfterRandomEvents == afterRandom)
            .OrderBy(e => e.QueuePriority)
            .ThenBy(e => e.Chain.name))
        {
            if (!IsChainAvailable(entry.Chain, day))
            {
                continue;
            }

            AddUnique(result, entry.Chain.EntryEvent);
        }
    }

    private void AppendRandomEvents(List<GameEvent> result, int day)
    {
        // With a config, BaseRandomEventsPerDay is used as is; without one, the legacy count minus
        // the events already queued is used, never below zero.
        int target = generationConfig != null ? generationConfig.BaseRandomEventsPerDay : Mathf.Max(0, legacyEventsPerDay - result.Count);
        List<EventChain> pool = GetRandomChainPool(day);
        // Drops chains whose entry event a story chain has already queued, so it cannot be picked
        // a second time.
        pool.RemoveAll(chain => chain?.EntryEvent != null && result.Contains(chain.EntryEvent));

        // Each pick is removed from the pool, so picks are made without replacement; the loop
        // stops at the target or when the pool runs out.
        for (int i = 0; i < target && pool.Count > 0; i++)
        {
            EventChain chain = GetWeightedRandomChain(pool);
            if (chain?.EntryEvent == null)
            {
                break;
            }

            AddUnique(result, chain.EntryEvent);
            pool.Remove(chain);
        }
    }

    /// <summary>
    /// Uses the set resolved for the day, falling back to all random chains when that set is null
    /// or empty. Either way, a chain qualifies only if it is in randomPoolChains and its entry
    /// event is available.
    /// </summary>
    private List<EventChain> GetRandomChainPool(int day)
    {
        RandomEventSet set = generationConfig != null ? generationConfig.ResolveRandomEventSetForDay(day) : null;
        if (set?.Chains == null || set.Chains.Count == 0)
        {
            return randomPoolChains
                .Where(chain => IsEligibleForRandomPool(chain, day))
                .ToList();
        }

        return set.Chains
            .Where(chain => IsEligibleForRandomPool(chain, day))
            .ToList();
    }

    private bool IsEligibleForRandomPool(EventChain chain, int day)
    {
        if (chain?.EntryEvent == null || !randomPoolChains.Contains(chain))
        {
            return false;
        }

        return IsAvailable(chain.EntryEvent, day);
    }

    /// <summary>
    /// Only scheduled story chains go through this check, so only they are excluded after
    /// CompleteChain; random chains are not affected by it.
    /// </summary>
    private bool IsChainAvailable(EventChain chain, int day)
    {
        if (chain?.EntryEvent == null)
        {
            return false;
        }

        if (state.completedChains.Contains(chain))
        {
            return false;
        }

        return IsAvailable(chain.EntryEvent, day);
    }

    /// <summary>
    /// Every check must pass: the inclusive day window, the inclusive reputation window, the
    /// once-only rule for completed story events, all required events completed, no blocked event
    /// completed, and the repeat delay elapsed.
    /// </summary>
    private bool IsAvailable(GameEvent gameEvent, int day)
    {
        if (gameEvent == null)
        {
            return false;
        }

        // Without a CurrencyManager, reputation counts as 0.
        int reputation = CurrencyManager.Instance != null ? CurrencyManager.Instance.GlobalReputation : 0;

        if (day < gameEvent.MinDay || day > gameEvent.MaxDay)
        {
            return false;
        }

        if (reputation < gameEvent.MinReputation || reputation > gameEvent.MaxReputation)
        {
            return false;
        }

        // Events that appear only in random chains stay repeatable after completion; story events
        // do not.
        if (storyEvents.Contains(gameEvent) && state.completedEvents.Contains(gameEvent))
        {
            return false;
        }

        foreach (GameEvent required in gameEvent.RequiredEvents)
        {
            if (required != null && !state.completedEvents.Contains(required))
            {
                return false;
            }
        }

        foreach (GameEvent blocked in gameEvent.BlockedEvents)
        {
            if (blocked != null && state.completedEvents.Contains(blocked))
            {
                return false;
            }
        }

        // For example, an event shown on day 3 with RepeatDelay 2 is blocked on day 4 (1 < 2) and
        // available again on day 5.
        if (state.lastShownDay.TryGetValue(gameEvent, out int lastShown) && day - lastShown < gameEvent.RepeatDelay)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Draws r from [0, total) and returns the first chain whose running weight sum exceeds r. For
    /// example, weights 3 and 1 give a total of 4: r = 0 to 2 picks the first chain and r = 3 the
    /// second. A total of zero or less returns the first chain.
    /// </summary>
    private static EventChain GetWeightedRandomChain(List<EventChain> pool)
    {
        if (pool == null || pool.Count == 0)
        {
            return null;
        }

        int totalWeight = pool.Sum(chain => chain.PickWeight);
        if (totalWeight <= 0)
        {
            return pool[0];
        }

        int random = UnityEngine.Random.Range(0, totalWeight);
        int cumulative = 0;

        foreach (EventChain chain in pool)
        {
            cumulative += chain.PickWeight;
            if (random < cumulative)
            {
                return chain;
            }
        }

        // Fallback for when no running sum exceeds the draw.
        return pool[0];
    }

    private static void AddUnique(List<GameEvent> result, GameEvent gameEvent)
    {
        if (gameEvent != null && !result.Contains(gameEvent))
        {
            result.Add(gameEvent);
        }
    }

    /// <summary>
    /// The day comes from CustomerManager, or is 0 when that manager is absent.
    /// </summary>
    private static int ResolveShopDay()
    {
        if (CustomerManager.Instance != null)
        {
            return CustomerManager.Instance.CurrentDay;
        }

        return 0;
    }

    /// <summary>
    /// A null event is ignored. Completed events feed the required and blocked checks and the
    /// once-only rule for story events.
    /// </summary>
    public void CompleteEvent(GameEvent gameEvent)
    {
        if (gameEvent != null)
        {
            state.completedEvents.Add(gameEvent);
        }
    }

    public void CompleteChain(EventChain chain)
    {
        if (chain != null)
        {
            state.completedChains.Add(chain);
        }
    }
}

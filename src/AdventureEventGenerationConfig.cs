/*
 * Asset describing how a day's events are built: a base pool of repeatable random chains, story
 * chains pinned to day indices, days that allow only story, a per-day random count, and day-ranged
 * overrides of the random pool. Callers ask it whether a day is story-only and which random set
 * applies to a day. It can also build deduplicated sets of every story GameEvent and of every
 * random chain across the base set and all phases.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AdventureEventGeneration", menuName = "Events/Adventure Event Generation")]
public class AdventureEventGenerationConfig : ScriptableObject
{
    [Header("Повторяемые цепочки (базовый пул)")]
    [SerializeField]
    private RandomEventSet randomEventSet;

    [Header("Сюжет / квест (конкретный день)")]
    [SerializeField]
    private List<ScheduledStoryEventChainEntry> scheduledStoryEventChains = new();

    [Header("Дни только с сюжетом")]
    [Tooltip("Как Day Index в Scheduled Story (0 = первый день). Без рандомных ивентов.")]
    [SerializeField]
    private List<int> questOnlyDayIndices = new();

    [Header("Сколько рандомных ивентов в день")]
    [SerializeField]
    private int baseRandomEventsPerDay = 2;

    [Header("Наборы рандомных цепочек по диапазону дней")]
    [SerializeField]
    private List<RandomEventSetPhase> randomEventSetPhases = new();

    public IReadOnlyList<ScheduledStoryEventChainEntry> ScheduledStoryEventChains => scheduledStoryEventChains;

    public RandomEventSet RandomEventSet => randomEventSet;

    public int BaseRandomEventsPerDay => baseRandomEventsPerDay;

    public IReadOnlyList<RandomEventSetPhase> RandomEventSetPhases => randomEventSetPhases;

    /// <summary>
    /// Linear scan of the configured indices; a null or empty list means no day is story-only.
    /// </summary>
    public bool IsQuestOnlyDay(int dayIndex)
    {
        if (questOnlyDayIndices == null || questOnlyDayIndices.Count == 0)
        {
            return false;
        }

        foreach (int day in questOnlyDayIndices)
        {
            if (day == dayIndex)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the set of the first phase in list order whose inclusive range contains the day, so
    /// overlaps resolve to the earlier entry: phases 1..5 and 3..8 both match day 4, and the first
    /// wins. Phases without a set are skipped, and the base set (which may itself be null) is the
    /// fallback.
    /// </summary>
    public RandomEventSet ResolveRandomEventSetForDay(int day)
    {
        RandomEventSet baseSet = randomEventSet;
        if (randomEventSetPhases == null)
        {
            return baseSet;
        }

        foreach (RandomEventSetPhase phase in randomEventSetPhases)
        {
            if (phase == null || phase.EventSet == null)
            {
                continue;
            }

            if (day < phase.MinDayInclusive || day > phase.MaxDayInclusive)
            {
                continue;
            }

            return phase.EventSet;
        }

        return baseSet;
    }

    /// <summary>
    /// Collects the GameEvents of every scheduled chain, entry events included, into one set, so an
    /// event listed in several chains appears once.
    /// </summary>
    public HashSet<GameEvent> BuildStoryEventSet()
    {
        HashSet<GameEvent> events = new();
        if (scheduledStoryEventChains == null)
        {
            return events;
        }

        foreach (ScheduledStoryEventChainEntry entry in scheduledStoryEventChains)
        {
            if (entry.Chain == null)
            {
                continue;
            }

            foreach (GameEvent gameEvent in entry.Chain.EnumerateGameEvents())
            {
                if (gameEvent != null)
                {
                    events.Add(gameEvent);
                }
            }
        }

        return events;
    }

    /// <summary>
    /// Union of the base set's chains and the chains of every phase; this is the full collection of
    /// chains that count as random.
    /// </summary>
    public HashSet<EventChain> BuildRandomChainSet()
    {
        HashSet<EventChain> chains = new();
        RegisterRandomSetChains(randomEventSet, chains);
        if (randomEventSetPhases != null)
        {
            foreach (RandomEventSetPhase phase in randomEventSetPhases)
            {
                if (phase?.EventSet != null)
                {
                    RegisterRandomSetChains(phase.EventSet, chains);
                }
            }
        }

        return chains;
    }

    /// <summary>
    /// A null set, a null chain list and null chains all add nothing.
    /// </summary>
    private static void RegisterRandomSetChains(RandomEventSet set, HashSet<EventChain> result)
    {
        if (set?.Chains == null)
        {
            return;
        }

        foreach (EventChain chain in set.Chains)
        {
            if (chain != null)
            {
                result.Add(chain);
            }
        }
    }
}

/// <summary>
/// Maps one day range to a random set; both bounds are inclusive, and a range whose Min exceeds its
/// Max matches no day.
/// </summary>
[System.Serializable]
public class RandomEventSetPhase
{
    [Tooltip("Включительно.")]
    public int MinDayInclusive;

    [Tooltip("Включительно.")]
    public int MaxDayInclusive;

    public RandomEventSet EventSet;
}

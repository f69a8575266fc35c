/*
 * Asset grouping one chain: an entry event, a list of all its nodes of mixed asset types, and a
 * weight for random picks. EnumerateGameEvents yields the entry event first, then each GameEvent
 * among the members, so the entry event appears twice if it is also listed as a member.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Event Chain", menuName = "Events/Event Chain")]
public class EventChain : ScriptableObject
{
    [Header("Chain")]
    [SerializeField]
    private GameEvent entryEvent;

    [Tooltip("Все узлы цепочки: GameEvent, AdventureEncounter, DialogueFrame, DialogueButton и adventure-фреймы.")]
    [SerializeField]
    private List<ScriptableObject> members = new();

    [Header("Random")]
    [Tooltip("Вес при выборе из Random Event Set. 0 — взять Weight у Entry Event.")]
    [SerializeField]
    private int weight;

    public GameEvent EntryEvent => entryEvent;

    public IReadOnlyList<ScriptableObject> Members => members;

    /// <summary>
    /// Uses the chain's weight if it is positive, otherwise the entry event's Weight, otherwise 1
    /// when there is no entry event; for example, weight 0 with an entry Weight of 5 gives 5.
    /// </summary>
    public int PickWeight => weight > 0 ? weight : entryEvent != null ? entryEvent.Weight : 1;

    public IEnumerable<GameEvent> EnumerateGameEvents()
    {
        if (entryEvent != null)
        {
            yield return entryEvent;
        }

        if (members == null)
        {
            yield break;
        }

        // Members that are not GameEvents, such as encounters and frames, are skipped here.
        foreach (ScriptableObject member in members)
        {
            if (member is GameEvent gameEvent)
            {
                yield return gameEvent;
            }
        }
    }
}

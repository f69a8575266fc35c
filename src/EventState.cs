/*
 * Progress record: the current day, completed events and chains, and the last day on which each
 * event was queued.
 */
using System.Collections.Generic;

[System.Serializable]
public class EventState
{
    public int currentDay;

    public HashSet<GameEvent> completedEvents = new HashSet<GameEvent>();
    public HashSet<EventChain> completedChains = new HashSet<EventChain>();

    public Dictionary<GameEvent, int> lastShownDay = new Dictionary<GameEvent, int>();
}

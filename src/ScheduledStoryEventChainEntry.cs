/*
 * Serializable inspector entry that schedules one story event chain for a given day, ordering it
 * by priority and optionally placing it after that day's random events.
 */
using System;
using UnityEngine;

/// <summary>
/// Одно сюжетное приключение с привязкой к дню.
/// </summary>
[Serializable]
public struct ScheduledStoryEventChainEntry
{
    [Tooltip("0 = первый день (в UI «День 1»). Совпадает с CustomerManager.CurrentDay.")]
    public int DayIndex;

    [Tooltip("Меньше — раньше в очереди приключения при одном DayIndex.")]
    public int QueuePriority;

    [Tooltip("Если включено — цепочка попадёт в очередь после всех рандомных в этот день.")]
    public bool VisitAfterRandomEvents;

    public EventChain Chain;
}

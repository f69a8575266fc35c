using System;
using UnityEngine;

/// <summary>
/// Один посетитель из сюжетной линии с привязкой к дню.
/// </summary>
[Serializable]
public struct ScheduledStoryCustomerEntry
{
    /// <summary>
    /// Zero-based, so DayIndex 2 shows as Day 3.
    /// </summary>
    [Tooltip("0 = первый день (в UI «День 1»). Совпадает с CustomerManager.CurrentDay.")]
    public int DayIndex;

    /// <summary>
    /// On the same day, priority 1 comes before priority 5.
    /// </summary>
    [Tooltip("Меньше — раньше в очереди при одном DayIndex (среди сюжетных с тем же слотом).")]
    public int QueuePriority;

    /// <summary>
    /// This is the ordering slot; priority ranks only within a slot.
    /// </summary>
    [Tooltip("Если включено — этот посетитель придёт после всех рандомных в этот день.")]
    public bool VisitAfterRandomVisitors;

    public Customer Customer;
}

using System;
using UnityEngine;

/// <summary>
/// Одна ступень: при достижении <see cref="minPercent"/> выдаётся <see cref="stars"/> звёзд.
/// </summary>
[Serializable]
public struct SigilStarTier
{
    /// <summary>
    /// A tier applies at or above this value, so 85% meets 80 but not 90.
    /// </summary>
    [Tooltip("Минимальная точность (%) для этого числа звёзд.")]
    [Range(0, 100)]
    public int minPercent;

    [Tooltip("Сколько звёзд выдать при точности не ниже minPercent.")]
    [Min(0)]
    public int stars;
}

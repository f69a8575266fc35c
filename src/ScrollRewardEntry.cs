using UnityEngine;

/// <summary>Запись тиража свитков по знаку и стихии.</summary>
[System.Serializable]
public class ScrollRewardEntry
{
    [Tooltip("Знак на свитке.")]
    public SigilSymbol sigilSymbol;

    [Tooltip("Стихия свитка.")]
    public ElementType elementType;

    /// <summary>
    /// Star rank passed as is to scroll creation; never negative.
    /// </summary>
    [Min(0)]
    public int stars;

    /// <summary>
    /// At least one copy per entry; the applier skips entries with a count of zero or less.
    /// </summary>
    [Min(1)]
    public int count = 1;
}

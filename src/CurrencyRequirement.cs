using UnityEngine;

/// <summary>
/// Minimum money and reputation. It is only checked, never charged.
/// </summary>
[CreateAssetMenu(fileName = "New Currency Requirement", menuName = "Dialogs/Currency Requirement")]
public class CurrencyRequirement : ScriptableObject
{
    [Tooltip("Минимум денег.")]
    [SerializeField]
    private int minMoney;

    [Tooltip("Минимум глобальной репутации.")]
    [SerializeField]
    private int minReputation;

    /// <summary>
    /// Both minimums are inclusive: money 10 satisfies a minimum of 10.
    /// </summary>
    public bool IsSatisfied(int money, int reputation)
    {
        return money >= minMoney && reputation >= minReputation;
    }
}

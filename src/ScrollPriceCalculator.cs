/*
 * Component that prices a scroll from its symbol's base price, its stars and the global
 * reputation, and is reachable through a static Instance set in Awake.
 */
using UnityEngine;

public class ScrollPriceCalculator : MonoBehaviour
{
    public static ScrollPriceCalculator Instance;

    [Tooltip("Запасная цена, если свиток без знака (для старых вызовов).")]
    [SerializeField] private int basePrice = 10;

    private void Awake()
    {
        Instance = this;
    }

    public int CalculatePrice(Scroll scroll)
    {
        int global = CurrencyManager.Instance != null ? CurrencyManager.Instance.GlobalReputation : CurrencyManager.DefaultGlobalReputation;
        return CalculatePrice(scroll, global);
    }

    /// <summary>
    /// Price = base × (1 + 0.75 × stars) × reputation/100, never below the base. For example, base
    /// 10 with 2 stars at reputation 100 gives 10 × 2.5 × 1 = 25, while reputation 20 gives 5,
    /// which is raised to 10. A null scroll uses the basePrice field with no stars.
    /// </summary>
    public int CalculatePrice(Scroll scroll, int globalReputation)
    {
        int basePriceFromSymbol = scroll != null ? scroll.SigilBasePrice : basePrice;
        float basePriceFloat = Mathf.Max(1, basePriceFromSymbol);
        float reputationFactor = globalReputation / 100f;
        float starsFactor = 1f + (scroll != null ? scroll.Stars : 0) * 0.75f;

        float finalPrice = basePriceFloat * starsFactor * reputationFactor;
        int minPrice = Mathf.Max(1, Mathf.RoundToInt(basePriceFloat));
        int finalPriceRounded = Mathf.RoundToInt(finalPrice);
        return Mathf.Max(minPrice, finalPriceRounded);
    }
}

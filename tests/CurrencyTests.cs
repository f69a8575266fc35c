/*
 * Checks CurrencyManager after a scene load. It becomes the Instance, and money changes report the
 * new total through OnMoneyChanged. Spending more than the balance fails and leaves the balance
 * unchanged, and reputation is clamped at both ends.
 */
using UnityEngine;
using Xunit;

public class CurrencyTests
{
    [Fact]
    public void MoneyAndReputationChangeThroughTheSceneManager()
    {
        EngineHost.Reset();
        var currency = new GameObject("Currency").AddComponent<CurrencyManager>()
            .SetField("money", 50)
            .SetField("globalReputation", 600);
        EngineHost.LoadScene();

        Assert.Same(currency, CurrencyManager.Instance);
        // Reputation is set to 600 before the load but reads as the maximum, so 600 is at or above
        // that cap.
        Assert.Equal(CurrencyManager.MaxGlobalReputation, currency.GlobalReputation);
        int moneySeen = -1, reputationSeen = -1;
        currency.OnMoneyChanged += m => moneySeen = m;
        currency.OnReputationChanged += r => reputationSeen = r;

        // 50 + 30 = 80 is reported. Spending 100 is refused, 81 is unaffordable, and spending
        // exactly 80 leaves 0.
        currency.AddMoney(30);
        Assert.Equal(80, moneySeen);
        Assert.False(currency.TrySpendMoney(100));
        Assert.False(currency.CanAfford(81));
        Assert.True(currency.TrySpendMoney(80));
        Assert.Equal(0, currency.Money);

        // A loss of 1000 stops at the minimum, and the event reports that clamped value.
        currency.AddReputation(-1000);
        Assert.Equal(CurrencyManager.MinGlobalReputation, reputationSeen);
    }
}

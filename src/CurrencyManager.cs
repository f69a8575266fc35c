/*
 * Holds the player's money and a global reputation clamped to 25 through 500, reachable through
 * the static Instance. Every change raises OnMoneyChanged or OnReputationChanged with the new
 * value, and calls that change nothing raise no event.
 */
using System;
using UnityEngine;

/// <summary>
/// Manages player currency (money) and global reputation.
/// </summary>
public class CurrencyManager : MonoBehaviour
{
    public static CurrencyManager Instance;
    public const int MinGlobalReputation = 25;
    public const int MaxGlobalReputation = 500;
    public const int DefaultGlobalReputation = 100;

    [SerializeField] private int money = 0;
    [SerializeField] private int globalReputation = DefaultGlobalReputation;

    public int Money => money;
    public int GlobalReputation => globalReputation;

    public event Action<int> OnMoneyChanged;
    public event Action<int> OnReputationChanged;

    private void Awake()
    {
        Instance = this;
        // Brings an inspector-set value into range before any other use.
        globalReputation = Mathf.Clamp(globalReputation, MinGlobalReputation, MaxGlobalReputation);
    }

    public void AddMoney(int amount)
    {
        // Only zero is skipped; negative amounts are applied as given.
        if (amount == 0)
        {
            return;
        }

        money += amount;
        OnMoneyChanged?.Invoke(money);
    }

    public void RemoveMoney(int amount)
    {
        // With too little money this does nothing and reports nothing; TrySpendMoney reports the
        // outcome instead.
        if (money >= amount)
        {
            money -= amount;
            OnMoneyChanged?.Invoke(money);
        }
    }

    public bool CanAfford(int amount)
    {
        return money >= amount;
    }

    public bool TrySpendMoney(int amount)
    {
        // A zero or negative amount counts as success with no change and no event.
        if (amount <= 0)
        {
            return true;
        }

        if (money < amount)
        {
            return false;
        }

        money -= amount;
        OnMoneyChanged?.Invoke(money);
        return true;
    }

    public void AddReputation(int amount)
    {
        if (amount == 0)
        {
            return;
        }

        // From 480, adding 50 gives 500. The event still fires when the value was already at a
        // bound and stays there.
        globalReputation = Mathf.Clamp(globalReputation + amount, MinGlobalReputation, MaxGlobalReputation);
        OnReputationChanged?.Invoke(globalReputation);
    }
}

/*
 * Counts ink bought from the shop per ink asset, keyed by the ink's instance ID, in a static
 * dictionary. The dictionary is cleared lazily whenever CustomerManager's current day differs from
 * the last day seen. Callers pass their own daily limit to GetRemaining or CanBuy, and record
 * sales with RegisterPurchase.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Учёт покупок чернил в магазине за текущий игровой день.
/// Сбрасывается при смене дня.
/// </summary>
public static class ShopDailyStock
{
    private static readonly Dictionary<int, int> PurchasedToday = new Dictionary<int, int>();
    /// <summary>
    /// Starting at int.MinValue makes the first call always sync to the current day and clear the
    /// dictionary.
    /// </summary>
    private static int _lastSyncedDay = int.MinValue;

    private static int GetGameDay()
    {
        // Without a CustomerManager every call sees day 0, so counts are never reset.
        return CustomerManager.Instance != null ? CustomerManager.Instance.CurrentDay : 0;
    }

    private static void SyncToCurrentDay()
    {
        int gameDay = GetGameDay();
        if (gameDay != _lastSyncedDay)
        {
            _lastSyncedDay = gameDay;
            PurchasedToday.Clear();
        }
    }

    public static int GetRemaining(Ink ink, int dailyLimit)
    {
        if (ink == null || dailyLimit <= 0)
        {
            return 0;
        }

        SyncToCurrentDay();
        int id = ink.GetInstanceID();
        PurchasedToday.TryGetValue(id, out int purchased);
        // With a limit of 300: after 250 bought, 50 remain; after 320, the result is clamped to 0.
        return Mathf.Max(0, dailyLimit - purchased);
    }

    public static void RegisterPurchase(Ink ink, int amount)
    {
        if (ink == null || amount <= 0)
        {
            return;
        }

        SyncToCurrentDay();
        int id = ink.GetInstanceID();
        PurchasedToday.TryGetValue(id, out int purchased);
        PurchasedToday[id] = purchased + amount;
    }

    public static bool CanBuy(Ink ink, int dailyLimit, int quantity)
    {
        // A quantity of 0 or less is never buyable, whatever remains.
        return quantity > 0 && quantity <= GetRemaining(ink, dailyLimit);
    }
}

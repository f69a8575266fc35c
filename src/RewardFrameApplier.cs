/*
 * Credits a reward frame to the player. Money and reputation go through the currency manager, and
 * resources, inks, sigil symbols and newly created scrolls go into the inventory. An acquisition
 * notification for the whole reward is raised at the end. Currency is still applied when no
 * inventory exists. In that case the item lists are skipped, but the notification fires anyway.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Начисляет содержимое RewardFrame в Inventory.</summary>
public static class RewardFrameApplier
{
    public static void Apply(RewardFrame reward)
    {
        if (reward == null)
        {
            return;
        }

        // Each currency value is applied only when it is non-zero and the manager exists; negative
        // values are passed on unchanged.
        if (reward.Money != 0 && CurrencyManager.Instance != null)
        {
            CurrencyManager.Instance.AddMoney(reward.Money);
        }

        if (reward.Reputation != 0 && CurrencyManager.Instance != null)
        {
            CurrencyManager.Instance.AddReputation(reward.Reputation);
        }

        if (Inventory.Instance == null)
        {
            AcquisitionNotificationCanvas.NotifyRewardFrame(reward);
            return;
        }

        IReadOnlyList<ResourceRewardEntry> resources = reward.Resources;
        for (int i = 0; i < resources.Count; i++)
        {
            ResourceRewardEntry entry = resources[i];
            if (entry == null || entry.resource == null || entry.count == 0)
            {
                continue;
            }

            // Resource counts are signed. A positive count adds, and a negative count consumes the
            // absolute amount, so -3 calls TryConsumeResource with 3. Its result is ignored, so a
            // shortfall does not stop the rest of the reward.
            if (entry.count > 0)
            {
                Inventory.Instance.AddResource(entry.resource, entry.count);
            }
            else
            {
                Inventory.Instance.TryConsumeResource(entry.resource, -entry.count);
            }
        }

        IReadOnlyList<InkRewardEntry> inks = reward.Inks;
        for (int i = 0; i < inks.Count; i++)
        {
            InkRewardEntry entry = inks[i];
            // Unlike resources, ink entries with zero or negative counts are dropped rather than
            // consumed.
            if (entry != null && entry.ink != null && entry.count > 0)
            {
                Inventory.Instance.AddInk(entry.ink, entry.count);
            }
        }

        IReadOnlyList<SigilSymbol> symbols = reward.SigilSymbols;
        for (int i = 0; i < symbols.Count; i++)
        {
            if (symbols[i] != null)
            {
                Inventory.Instance.AddSigilSymbol(symbols[i]);
            }
        }

        IReadOnlyList<ScrollRewardEntry> scrolls = reward.Scrolls;
        for (int i = 0; i < scrolls.Count; i++)
        {
            ScrollRewardEntry entry = scrolls[i];
            if (entry == null || entry.sigilSymbol == null || entry.count <= 0)
            {
                continue;
            }

            // Each unit of count builds a separate scroll, so a count of 3 makes three CreateSigil
            // and three AddScroll calls with the same symbol, element and stars.
            for (int j = 0; j < entry.count; j++)
            {
                Scroll scroll = Scroll.CreateSigil(entry.sigilSymbol, entry.elementType, entry.stars);
                Inventory.Instance.AddScroll(scroll);
            }
        }

        AcquisitionNotificationCanvas.NotifyRewardFrame(reward);
    }
}

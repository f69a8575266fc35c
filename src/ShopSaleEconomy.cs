using UnityEngine;

/// <summary>
/// Reputation figures of the shop counter. The option label and the sale itself both use these, so
/// the player is paid exactly what the label reads. Gains are the sell option's authored
/// ReputationChange (plus one per star for a scroll), cut to what is left below
/// CurrencyManager.MaxGlobalReputation.
/// </summary>
public static class ShopSaleEconomy
{
    /// <summary>
    /// A refusal costs this percentage of the current reputation.
    /// </summary>
    private const int RefuseLossPercent = 5;

    /// <summary>
    /// Sell option's ReputationChange plus the scroll's stars. For example, ReputationChange 2 and
    /// a 3-star scroll give 5; at reputation 498 only 2 are left to gain, so it gives 2.
    /// </summary>
    public static int ComputeReputationGainOnSell(DialogueFrame frame, Scroll scroll, int globalReputation)
    {
        DialogueButton sellOption = FindSellOption(frame);
        int gain = (sellOption != null ? sellOption.ReputationChange : 0) + (scroll != null ? scroll.Stars : 0);
        return CapToMaximum(gain, globalReputation);
    }

    /// <summary>
    /// A resource has no stars, so only the pressed option's ReputationChange counts (the frame's
    /// first sell option when no button is given).
    /// </summary>
    public static int ComputeReputationGainOnResourceSell(DialogueFrame frame, Resource resource, int globalReputation, DialogueButton button)
    {
        DialogueButton sellOption = button != null ? button : FindSellOption(frame);
        return CapToMaximum(sellOption != null ? sellOption.ReputationChange : 0, globalReputation);
    }

    /// <summary>
    /// A positive amount to subtract: RefuseLossPercent of the current reputation, at least 1. For
    /// example, 5 at reputation 100 and 25 at 500.
    /// </summary>
    public static int ComputeReputationLossOnRefuse(int globalReputation)
    {
        return Mathf.Max(1, globalReputation * RefuseLossPercent / 100);
    }

    /// <summary>
    /// The frame's first option that leads to a SellFrame, or null.
    /// </summary>
    internal static DialogueButton FindSellOption(DialogueFrame frame)
    {
        if (frame == null || frame.DialogueButtons == null)
        {
            return null;
        }

        foreach (DialogueButton button in frame.DialogueButtons)
        {
            if (button != null && button.NextFrame is SellFrame)
            {
                return button;
            }
        }

        return null;
    }

    private static int CapToMaximum(int gain, int globalReputation)
    {
        return Mathf.Min(gain, CurrencyManager.MaxGlobalReputation - globalReputation);
    }
}

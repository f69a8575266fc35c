/// <summary>
/// Requirement checks shared by every dialogue flow (customer, exploration, plain runtime). They read
/// the counter item the flow registered, the money and reputation of CurrencyManager, and the frame
/// the flow shows now.
/// </summary>
public static class DialogueFlowExtensions
{
    /// <summary>
    /// A button that takes a counter scroll needs a registered scroll matching one of its
    /// requirements, since that scroll is what the click takes. Other buttons pass.
    /// </summary>
    public static bool CanFulfillButtonScrollRequirement(this IDialogueFlow flow, DialogueButton button)
    {
        if (button == null || !button.RequiresCounterScroll)
        {
            return true;
        }

        WorldScroll2D scroll = flow?.CurrentSellScroll;
        return scroll != null && button.TryGetMatchingRequirement(scroll.ScrollData, out _);
    }

    /// <summary>
    /// Same rule as the scroll check, for a resource on the counter.
    /// </summary>
    public static bool CanFulfillButtonResourceRequirement(this IDialogueFlow flow, DialogueButton button)
    {
        if (button == null || !button.RequiresCounterResource)
        {
            return true;
        }

        WorldResource2D resource = flow?.CurrentSellResource;
        return resource != null && button.TryGetMatchingRequirement(resource.ResourceData, out _);
    }

    /// <summary>
    /// Passes when the button has no currency flag or no requirement assigned; otherwise one of
    /// its requirements must be met by the current money and reputation.
    /// </summary>
    public static bool CanFulfillButtonCurrencyRequirement(this IDialogueFlow flow, DialogueButton button)
    {
        if (button == null || !button.RequiresCurrency || !button.HasCurrencyRequirements())
        {
            return true;
        }

        return button.IsCurrencySatisfied(GetMoney(), GetReputation());
    }

    /// <summary>
    /// True when the flow shows no DialogueFrame or its frame has no currency requirement.
    /// </summary>
    public static bool IsCurrentFrameCurrencySatisfied(this IDialogueFlow flow)
    {
        if (!TryGetCurrentDialogueFrame(flow, out DialogueFrame frame) || !frame.HasCurrencyRequirements())
        {
            return true;
        }

        return frame.IsCurrencySatisfied(GetMoney(), GetReputation());
    }

    /// <summary>
    /// The current frame's rule (its own requirements or one of its buttons'); false with no frame.
    /// </summary>
    public static bool CanAcceptScroll(this IDialogueFlow flow, Scroll scroll)
    {
        return TryGetCurrentDialogueFrame(flow, out DialogueFrame frame) && frame.CanAcceptScroll(scroll);
    }

    public static bool CanAcceptResource(this IDialogueFlow flow, Resource resource)
    {
        return TryGetCurrentDialogueFrame(flow, out DialogueFrame frame) && frame.CanAcceptResource(resource);
    }

    /// <summary>
    /// IDialogueFlow does not expose the current frame, so each known flow type is asked directly.
    /// </summary>
    private static bool TryGetCurrentDialogueFrame(IDialogueFlow flow, out DialogueFrame frame)
    {
        switch (flow)
        {
            case CustomerDialogueManager customerFlow:
                return customerFlow.TryGetCurrentDialogueFrame(out frame);
            case AdventureManager adventureFlow:
                return adventureFlow.TryGetCurrentDialogueFrame(out frame);
            case DialogueWindowRuntime runtime:
                return runtime.TryGetCurrentDialogueFrame(out frame);
            default:
                frame = null;
                return false;
        }
    }

    private static int GetMoney()
    {
        return CurrencyManager.Instance != null ? CurrencyManager.Instance.Money : 0;
    }

    private static int GetReputation()
    {
        return CurrencyManager.Instance != null ? CurrencyManager.Instance.GlobalReputation : 0;
    }
}

/// <summary>
/// Resolves the dialogue line for the customer at the counter (cached dialogue text first, then the dialogue frame).
/// </summary>
public static class CurrentCustomerDialogueText
{
    /// <summary>
    /// Returns false with both outputs empty when there is no current customer. Otherwise
    /// customerName is set even if no text is found. The dialogue manager's cached text is tried
    /// before the customer's dialogue frame.
    /// </summary>
    public static bool TryGet(out string dialogueText, out string customerName, CustomerDialogueManager dialogueManager = null)
    {
        dialogueText = string.Empty;
        customerName = string.Empty;

        CustomerManager manager = CustomerManager.Instance;
        if (manager == null || manager.CurrentCustomer == null)
        {
            return false;
        }

        Customer customer = manager.CurrentCustomer;
        customerName = customer.Name ?? string.Empty;

        if (dialogueManager == null)
        {
            // Without a manager passed in, the scene is searched once per call.
            dialogueManager = UnityEngine.Object.FindFirstObjectByType<CustomerDialogueManager>();
        }

        if (dialogueManager != null && dialogueManager.TryGetCustomerDialogueText(out string cached))
        {
            dialogueText = cached;
            return true;
        }

        return TryGetFrameText(customer, out dialogueText);
    }

    public static bool TryGetFrameText(Customer customer, out string text)
    {
        text = string.Empty;
        // Story and random customers use their dialogue frame, and special story customers their
        // start frame. Any other customer type has no frame and yields false.
        DialogueFrame frame = customer switch
        {
            StoryCustomer story => story.DialogueFrame,
            SpecialStoryCustomer special => special.StartDialogueFrame,
            RuntimeRandomCustomer random => random.DialogueFrame,
            _ => null
        };

        if (frame == null)
        {
            return false;
        }

        text = frame.Text ?? string.Empty;
        // Whitespace-only frame text returns false, though text still holds it.
        return !string.IsNullOrWhiteSpace(text);
    }
}

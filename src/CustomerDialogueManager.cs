using System;
using UnityEngine;

/// <summary>
/// Runs the shop visitor's dialogue on a <see cref="DialogueWindowRuntime"/>: checks and takes
/// counter items, pays sales, applies refusals and rewards, and sends the visitor away when the
/// dialogue ends by itself.
/// </summary>
public class CustomerDialogueManager : MonoBehaviour, IDialogueFlow
{
    [Header("Диалог")]
    [SerializeField] private DialogueWindowRuntime dialogueRuntime;
    [Tooltip("Панель диалога покупателя. Пусто — Default Host у DialogueWindowRuntime.")]
    [SerializeField] private DialoguePanelHost panelHost;

    private bool dialogueActive;
    private bool advanceCustomerOnEnd;
    private bool advanceCustomerPending;
    private string dialogueText;

    /// <summary>
    /// Raised each time a DialogueFrame of the visitor's dialogue is shown.
    /// </summary>
    public event Action<DialogueFrame> DialogueFrameChanged;

    /// <summary>
    /// Set by the counter (ProductArea) while an acceptable item lies on it; a sale clears it.
    /// </summary>
    public bool CanSell { get; set; }

    public bool HasDialogueInProgress => dialogueActive;

    public WorldScroll2D CurrentSellScroll =>
        dialogueRuntime != null ? dialogueRuntime.CurrentSellScroll : null;

    public WorldResource2D CurrentSellResource =>
        dialogueRuntime != null ? dialogueRuntime.CurrentSellResource : null;

    /// <summary>
    /// The visitor's line last shown. It is kept while the panel is hidden and cleared when the
    /// dialogue ends.
    /// </summary>
    public bool TryGetCustomerDialogueText(out string text)
    {
        text = dialogueActive ? dialogueText : null;
        if (text == null)
        {
            text = string.Empty;
            return false;
        }

        return true;
    }

    public bool TryGetCurrentDialogueFrame(out DialogueFrame frame)
    {
        if (dialogueActive && dialogueRuntime != null && dialogueRuntime.TryGetCurrentDialogueFrame(out frame))
        {
            return true;
        }

        frame = null;
        return false;
    }

    /// <summary>
    /// Starts the visitor's dialogue; with FromCustomer options, its end calls the next visitor.
    /// </summary>
    public void StartDialog(DialogueFrame frame, Customer customer)
    {
        if (dialogueRuntime == null)
        {
            Debug.LogWarning("CustomerDialogueManager: назначьте DialogueWindowRuntime.", this);
            return;
        }

        DialogueStartOptions options = DialogueStartOptions.FromCustomer(customer, panelHost);
        options.DialogueFlow = this;
        advanceCustomerOnEnd = options.AdvanceCustomerOnEnd;
        advanceCustomerPending = false;
        dialogueText = null;
        dialogueActive = true;

        // Removing before adding keeps exactly one handler attached.
        dialogueRuntime.OnDialogueFinished -= HandleDialogueFinished;
        dialogueRuntime.OnDialogueFinished += HandleDialogueFinished;
        dialogueRuntime.StartDialog(frame, options);
        NotifyFrameShown();
    }

    /// <summary>
    /// Ends the dialogue from outside (the visitor is replaced, a new day) without advancing the
    /// queue.
    /// </summary>
    public void EndDialogue()
    {
        advanceCustomerPending = false;
        if (!dialogueActive)
        {
            return;
        }

        // Cleared first, so the runtime's finish notification is not taken as a natural end.
        ClearDialogueState();
        if (dialogueRuntime != null)
        {
            dialogueRuntime.EndDialogue();
        }
    }

    public void NextFrame(Frame frame, DialogueButton button = null)
    {
        // Requirements are checked before anything is taken, as in AdventureManager.NextFrame.
        if (button != null && button.RequiresCounterScroll && !this.CanFulfillButtonScrollRequirement(button))
        {
            return;
        }

        if (button != null && button.RequiresCounterResource && !this.CanFulfillButtonResourceRequirement(button))
        {
            return;
        }

        // Currency is only checked here, not deducted.
        if (button != null && button.RequiresCurrency && !this.CanFulfillButtonCurrencyRequirement(button))
        {
            return;
        }

        // A sale takes the counter item itself, so it is not consumed here first.
        if (!(frame is SellFrame))
        {
            ConsumeRequiredCounterItems(button);
        }

        ShowFrame(frame, button);
    }

    private void ShowFrame(Frame frame, DialogueButton button)
    {
        switch (frame)
        {
            case SellFrame sellFrame:
                // Without an item to sell the dialogue stays where it is, as a dimmed option does.
                if (!CanSell || !TrySellCounterItem(button))
                {
                    return;
                }

                ShowFrame(sellFrame.NextFrameAfterSell, button);
                return;
            case RewardFrame rewardFrame:
                RewardFrameApplier.Apply(rewardFrame);
                ShowFrame(rewardFrame.NextFrameAfterReward, button);
                return;
            case TutorialFrame tutorialFrame:
                TutorialFrameRunner.Apply(tutorialFrame);
                ShowFrame(tutorialFrame.NextFrameAfterTutorial, button);
                return;
            case ActivateLevelObjectFrame activateFrame:
                ActivateLevelObjectFrameApplier.Apply(activateFrame);
                ShowFrame(activateFrame.NextFrameAfterActivation, button);
                return;
            case RejectFrame:
                ApplyRefuseReputationLoss();
                break;
        }

        // Dialogue frames (a RejectFrame included), camera moves and the end (null) go to
        // the runtime.
        dialogueRuntime.NextFrame(frame, button);
        NotifyFrameShown();
    }

    /// <summary>
    /// Pays the registered scroll (ScrollPriceCalculator) or resource (ResolveResourceSellPrice)
    /// with the reputation gain of ShopSaleEconomy, the figures the sell option reads, then removes
    /// the item from the counter.
    /// </summary>
    private bool TrySellCounterItem(DialogueButton button)
    {
        TryGetCurrentDialogueFrame(out DialogueFrame frame);
        int reputation = CurrencyManager.Instance != null ? CurrencyManager.Instance.GlobalReputation : 0;
        WorldScroll2D scroll = CurrentSellScroll;
        WorldResource2D resource = CurrentSellResource;
        GameObject soldObject;
        int price;
        int gain;

        if (scroll != null)
        {
            soldObject = scroll.gameObject;
            price = ScrollPriceCalculator.Instance != null ? ScrollPriceCalculator.Instance.CalculatePrice(scroll.ScrollData) : 0;
            gain = ShopSaleEconomy.ComputeReputationGainOnSell(frame, scroll.ScrollData, reputation);
        }
        else if (resource != null)
        {
            soldObject = resource.gameObject;
            price = ResolveResourceSellPrice(resource.ResourceData);
            gain = ShopSaleEconomy.ComputeReputationGainOnResourceSell(frame, resource.ResourceData, reputation, button);
        }
        else
        {
            return false;
        }

        if (CurrencyManager.Instance != null)
        {
            CurrencyManager.Instance.AddMoney(price);
            CurrencyManager.Instance.AddReputation(gain);
        }

        AcquisitionNotificationCanvas.NotifyMoney(price);
        AcquisitionNotificationCanvas.NotifyReputation(gain);

        Destroy(soldObject);
        ClearCounterItem();
        return true;
    }

    /// <summary>
    /// A resource's price is the PriceReward of the current frame's sell option (0 without one).
    /// </summary>
    public int ResolveResourceSellPrice(Resource resource)
    {
        if (resource == null || !TryGetCurrentDialogueFrame(out DialogueFrame frame))
        {
            return 0;
        }

        DialogueButton sellOption = ShopSaleEconomy.FindSellOption(frame);
        return sellOption != null ? sellOption.PriceReward : 0;
    }

    /// <summary>
    /// Same figures as ProductArea's wrong-item penalty: the notice shows what was actually lost
    /// after clamping.
    /// </summary>
    private static void ApplyRefuseReputationLoss()
    {
        if (CurrencyManager.Instance == null)
        {
            return;
        }

        int before = CurrencyManager.Instance.GlobalReputation;
        CurrencyManager.Instance.AddReputation(-ShopSaleEconomy.ComputeReputationLossOnRefuse(before));
        int delta = before - CurrencyManager.Instance.GlobalReputation;
        if (delta > 0)
        {
            AcquisitionNotificationCanvas.NotifyReputation(-delta);
        }
    }

    /// <summary>
    /// A button asking for a counter item takes it when pressed.
    /// </summary>
    private void ConsumeRequiredCounterItems(DialogueButton button)
    {
        if (button == null)
        {
            return;
        }

        if (button.RequiresCounterScroll && CurrentSellScroll != null)
        {
            Destroy(CurrentSellScroll.gameObject);
            ClearCounterItem();
        }

        if (button.RequiresCounterResource && CurrentSellResource != null)
        {
            Destroy(CurrentSellResource.gameObject);
            ClearCounterItem();
        }
    }

    private void ClearCounterItem()
    {
        RegisterSellScroll(null);
        RegisterSellResource(null);
        CanSell = false;
    }

    public void RegisterSellScroll(WorldScroll2D scroll)
    {
        dialogueRuntime?.RegisterSellScroll(scroll);
    }

    public void RegisterSellResource(WorldResource2D resource)
    {
        dialogueRuntime?.RegisterSellResource(resource);
    }

    public void RefreshOptionButtons()
    {
        dialogueRuntime?.RefreshOptionButtons();
    }

    private void NotifyFrameShown()
    {
        if (!TryGetCurrentDialogueFrame(out DialogueFrame frame))
        {
            return;
        }

        dialogueText = frame.Text ?? string.Empty;
        DialogueFrameChanged?.Invoke(frame);
        if (CustomerManager.Instance != null)
        {
            CustomerManager.Instance.NotifyDialogueFrameChanged(frame);
        }
    }

    /// <summary>
    /// The runtime ended the dialogue by itself (no next frame). The next visitor is called on the
    /// next Update, once no visit animation runs, so the queue never advances inside this call.
    /// </summary>
    private void HandleDialogueFinished()
    {
        if (!dialogueActive)
        {
            return;
        }

        bool advance = advanceCustomerOnEnd;
        ClearDialogueState();
        advanceCustomerPending = advance;
    }

    private void ClearDialogueState()
    {
        dialogueActive = false;
        dialogueText = null;
        if (dialogueRuntime != null)
        {
            dialogueRuntime.OnDialogueFinished -= HandleDialogueFinished;
        }
    }

    private void Update()
    {
        if (!advanceCustomerPending || CustomerManager.Instance == null || CustomerManager.Instance.IsVisitTransitionRunning)
        {
            return;
        }

        advanceCustomerPending = false;
        CustomerManager.Instance.NextCustomer();
    }
}

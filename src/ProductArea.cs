/*
 * Trigger zone where dropped scrolls and resources are offered to whichever dialogue is active,
 * with a customer dialogue in progress taking priority over an adventure event dialogue. An
 * acceptable item becomes the flow's registered sell item, with CanSell set and the option buttons
 * refreshed. An unacceptable item is thrown back out. Each rejection by a non-quest customer
 * counts toward maxAttempts, after which reputation drops and the next customer is called; the
 * count resets when the customer changes. Dialogue frame changes re-check an item already lying in
 * the zone, and the registered item leaving the zone clears the offer.
 */
using UnityEngine;

public class ProductArea : MonoBehaviour
{
    [SerializeField] private CustomerDialogueManager customerDialogueManager;
    [SerializeField] private AdventureManager adventureManager;
    /// <summary>
    /// With the default of 3, the third rejected item for the same non-quest customer sends that
    /// customer away.
    /// </summary>
    [SerializeField] private int maxAttempts = 3;

    private int attempts;

    private void Awake()
    {
        if (adventureManager == null)
            adventureManager = FindFirstObjectByType<AdventureManager>();
    }

    private void OnEnable()
    {
        // OnCustomerChanged is a static event, so it is unsubscribed in OnDisable to stop it
        // calling into a disabled or destroyed zone.
        CustomerManager.OnCustomerChanged += ResetAttempts;
        if (customerDialogueManager != null)
            customerDialogueManager.DialogueFrameChanged += OnDialogueFrameChanged;
    }

    private void OnDisable()
    {
        CustomerManager.OnCustomerChanged -= ResetAttempts;
        if (customerDialogueManager != null)
            customerDialogueManager.DialogueFrameChanged -= OnDialogueFrameChanged;
    }

    private void ResetAttempts()
    {
        attempts = 0;
    }

    private void OnDialogueFrameChanged(DialogueFrame frame)
    {
        RefreshSellStateForRegisteredItem();
    }

    // =========================
    // ВХОД В ОБЛАСТЬ
    // =========================

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // A collider that carries both components is handled only as a scroll.
        var worldScroll = collision.GetComponent<WorldScroll2D>();
        if (worldScroll != null)
        {
            HandleScrollEnter(worldScroll);
            return;
        }

        var worldResource = collision.GetComponent<WorldResource2D>();
        if (worldResource != null)
            HandleResourceEnter(worldResource);
    }

    private void HandleScrollEnter(WorldScroll2D worldScroll)
    {
        Scroll scroll = worldScroll.ScrollData;

        // With no active dialogue the item is not registered anywhere; the customer dialogue's
        // sell state is cleared instead.
        if (!TryGetActiveDialogueFlow(out var flow))
        {
            customerDialogueManager.CanSell = false;
            customerDialogueManager.RegisterSellScroll(null);
            return;
        }

        if (flow.CanAcceptScroll(scroll))
        {
            flow.CanSell = true;
            flow.RegisterSellScroll(worldScroll);
            RefreshOptionButtons(flow);
        }
        else
        {
            RejectWrongItem(worldScroll.gameObject);
        }
    }

    private void HandleResourceEnter(WorldResource2D worldResource)
    {
        Resource resource = worldResource.ResourceData;

        if (!TryGetActiveDialogueFlow(out var flow))
        {
            customerDialogueManager.CanSell = false;
            customerDialogueManager.RegisterSellResource(null);
            return;
        }

        if (flow.CanAcceptResource(resource))
        {
            flow.CanSell = true;
            flow.RegisterSellResource(worldResource);
            RefreshOptionButtons(flow);
        }
        else
        {
            RejectWrongItem(worldResource.gameObject);
        }
    }

    /// <summary>
    /// Customer dialogue is checked first, so while one is in progress an active adventure event
    /// dialogue is ignored.
    /// </summary>
    private bool TryGetActiveDialogueFlow(out IDialogueFlow flow)
    {
        if (CustomerManager.Instance != null &&
            CustomerManager.Instance.CurrentCustomer != null &&
            customerDialogueManager != null &&
            customerDialogueManager.HasDialogueInProgress)
        {
            flow = customerDialogueManager;
            return true;
        }

        if (adventureManager != null && adventureManager.IsEventDialogueActive)
        {
            flow = adventureManager;
            return true;
        }

        flow = null;
        return false;
    }

    private bool CanInteractWithCustomer()
    {
        return TryGetActiveDialogueFlow(out _);
    }

    /// <summary>
    /// Свиток или ресурс мог лечь в зоне до старта диалога — триггер уже не сработает.
    /// </summary>
    private void RefreshSellStateForRegisteredItem()
    {
        if (customerDialogueManager == null)
            return;

        if (!TryGetActiveDialogueFlow(out var flow))
            return;

        // A registered scroll is checked first and returns early, so a resource registered at the
        // same time is not re-checked here.
        WorldScroll2D worldScroll = flow.CurrentSellScroll;
        if (worldScroll != null)
        {
            Scroll data = worldScroll.ScrollData;
            if (flow.CanAcceptScroll(data))
            {
                flow.CanSell = true;
                RefreshOptionButtons(flow);
            }
            else
            {
                // An item the new frame no longer accepts is unregistered but stays physically in
                // the zone. It is checked again only when it re-enters.
                flow.CanSell = false;
                flow.RegisterSellScroll(null);
                RefreshOptionButtons(flow);
            }

            return;
        }

        WorldResource2D worldResource = flow.CurrentSellResource;
        if (worldResource == null)
            return;

        Resource resource = worldResource.ResourceData;
        if (flow.CanAcceptResource(resource))
        {
            flow.CanSell = true;
            RefreshOptionButtons(flow);
        }
        else
        {
            flow.CanSell = false;
            flow.RegisterSellResource(null);
            RefreshOptionButtons(flow);
        }
    }

    private static void RefreshOptionButtons(IDialogueFlow flow)
    {
        // RefreshOptionButtons is called on the concrete types; any other IDialogueFlow
        // implementation gets no button refresh.
        switch (flow)
        {
            case CustomerDialogueManager cdm:
                cdm.RefreshOptionButtons();
                break;
            case AdventureManager am:
                am.RefreshOptionButtons();
                break;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        var worldScroll = collision.GetComponent<WorldScroll2D>();
        if (worldScroll != null)
        {
            // Only the registered scroll cancels the offer on exit; other scrolls leaving the zone
            // change nothing.
            if (TryGetActiveDialogueFlow(out var flow) && flow.CurrentSellScroll == worldScroll)
                ClearCounterOffer();

            return;
        }

        var worldResource = collision.GetComponent<WorldResource2D>();
        if (worldResource != null && TryGetActiveDialogueFlow(out var flowRes) &&
            flowRes.CurrentSellResource == worldResource)
        {
            ClearCounterOffer();
        }
    }

    private void ClearCounterOffer()
    {
        // Both the scroll and the resource slots are cleared, whichever item left.
        if (TryGetActiveDialogueFlow(out var flow))
        {
            flow.CanSell = false;
            flow.RegisterSellScroll(null);
            flow.RegisterSellResource(null);
            RefreshOptionButtons(flow);
        }
        else
        {
            customerDialogueManager.CanSell = false;
            customerDialogueManager.RegisterSellScroll(null);
            customerDialogueManager.RegisterSellResource(null);
            customerDialogueManager.RefreshOptionButtons();
        }
    }

    // =========================
    // НЕВЕРНЫЙ ПРЕДМЕТ
    // =========================

    private void RejectWrongItem(GameObject itemObject)
    {
        Customer customer = CustomerManager.Instance.CurrentCustomer;
        // Without a current customer, for example during an adventure event alone, the wrong item
        // is neither thrown nor counted.
        if (customer == null || itemObject == null)
            return;

        ThrowItem(itemObject);

        // Quest customers get the item thrown back but never run out of attempts.
        if (customer.IsQuestCustomer)
            return;

        attempts++;

        if (attempts >= maxAttempts)
        {
            ApplyWrongItemReputationPenaltyOnCustomerLeave();
            CustomerManager.Instance.NextCustomer();
        }
    }

    /// <summary>
    /// Штраф репутации, когда покупатель уходит после нескольких неверных предметов.
    /// </summary>
    private static void ApplyWrongItemReputationPenaltyOnCustomerLeave()
    {
        if (CurrencyManager.Instance == null)
            return;

        int before = CurrencyManager.Instance.GlobalReputation;
        int loss = ShopSaleEconomy.ComputeReputationLossOnRefuse(before);
        CurrencyManager.Instance.AddReputation(-loss);
        // The loss is measured after AddReputation, so the notification shows the change actually
        // applied. Nothing is shown when reputation did not drop.
        int delta = before - CurrencyManager.Instance.GlobalReputation;
        if (delta > 0)
            AcquisitionNotificationCanvas.NotifyReputation(-delta);
    }

    private static void ThrowItem(GameObject itemObject)
    {
        Rigidbody2D rb = itemObject.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // Velocity is zeroed first so every rejected item gets the same impulse of (7, 14), up
            // and to the right, whatever its previous motion.
            rb.linearVelocity = Vector2.zero;
            rb.AddForce(new Vector2(7f, 14f), ForceMode2D.Impulse);
        }
    }
}

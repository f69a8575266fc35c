/*
 * Runs a two-tab shop window. The shelf tab's ShopItemRow children hold cart quantities of ink.
 * The workshop tab's ShopInkCraftRow children hold craft portions, which cost money plus a
 * resource. One confirm button serves both tabs: _isWorkshopView decides whether a click goes to
 * TryPurchaseCart or TryCraftCart, and RefreshCartTotal recomputes the total, the button label and
 * whether the button is interactable for the active tab. Money and inventory events refresh rows
 * and totals, but not while _isCartTransaction is set during checkout. Per-ink daily limits go
 * through ShopDailyStock, and enabling the window also opens or resumes the shopkeeper dialogue.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Магазин: вкладки «Магазин» (чернила) и «Мастерская» (созданные чернила).
/// В магазине покупка сразу добавляет чернила в инвентарь; корзина оформляется кнопкой.
/// В мастерской списание ресурса и денег происходит только по кнопке «Создать».
/// </summary>
public class ShopController : MonoBehaviour
{
    /// <summary>
    /// Snapshot of one craft row's cart, taken in TryCraftCart's validation pass so that the spend,
    /// consume and grant passes don't re-read the rows. InkAmount is InkAmountPerCraft × Packs, and
    /// ResourceAmount is ResourceAmountPerCraft × Packs, or 0 when the row needs no resource; for
    /// example, 3 packs at 100 ink and 2 resource give 300 and 6.
    /// </summary>
    private readonly struct PendingCraftOrder
    {
        public PendingCraftOrder(
            ShopInkCraftRow row,
            Ink ink,
            int packs,
            int inkAmount,
            Resource resource,
            int resourceAmount,
            int lineTotal)
        {
            Row = row;
            Ink = ink;
            Packs = packs;
            InkAmount = inkAmount;
            Resource = resource;
            ResourceAmount = resourceAmount;
            LineTotal = lineTotal;
        }

        public ShopInkCraftRow Row { get; }

        public Ink Ink { get; }

        public int Packs { get; }

        public int InkAmount { get; }

        public Resource Resource { get; }

        public int ResourceAmount { get; }

        public int LineTotal { get; }
    }

    [Header("Диалог")]
    [SerializeField] private DialogueWindowRuntime dialogueRuntime;

    [Tooltip("Первый кадр разговора с продавцом (ScriptableObject).")]
    [SerializeField] private DialogueFrame openingDialogue;

    [SerializeField] private string shopkeeperName = "Продавец";

    /// <summary>
    /// Only matters together with dialogueRuntime: OnDisable hides with state kept, and
    /// OpenShopDialogue then calls ShowResume instead of restarting.
    /// </summary>
    [Tooltip("При повторном открытии окна продолжить с того же кадра (если игрок не дошёл до конца дерева).")]
    [SerializeField] private bool resumeDialogueWhenReopening = true;

    [Tooltip("Вызывать открытие диалога в OnEnable (когда окно магазина активируется).")]
    [SerializeField] private bool openDialogueOnEnable = true;

    [Header("Инвентарь")]
    [Tooltip("Если пусто — используется Inventory.Instance.")]
    [SerializeField] private Inventory inventory;

    [Header("Отображение валюты (опционально)")]
    [SerializeField] private TMP_Text moneyText;
    [SerializeField] private TMP_Text reputationText;
    /// <summary>
    /// Passed to string.Format with the amount as argument {0}, so the format may reference only
    /// index 0.
    /// </summary>
    [SerializeField] private string moneyTextFormat = "Деньги: {0}";
    [SerializeField] private string reputationTextFormat = "Репутация: {0}";

    [Header("Корзина")]
    [SerializeField] private TMP_Text cartTotalText;
    [SerializeField] private Button confirmPurchaseButton;

    [SerializeField]
    [Tooltip("Подпись на кнопке. Если пусто — ищется Text (TMP) среди дочерних кнопки.")]
    private TMP_Text confirmPurchaseButtonLabel;

    [SerializeField]
    private string purchaseButtonLabel = "Купить";

    [SerializeField]
    private string craftButtonLabel = "Создать";

    [Header("Вкладки «Магазин» / «Мастерская»")]
    [SerializeField]
    private Button shopTabButton;

    [SerializeField]
    private Button workshopTabButton;

    [SerializeField]
    private GameObject shopViewRoot;

    [SerializeField]
    private GameObject workshopViewRoot;

    /// <summary>
    /// Arrays found under each tab root; they are re-filled by many public methods, so rows added
    /// at runtime get picked up on the next call.
    /// </summary>
    private ShopItemRow[] _shopRows;
    private ShopInkCraftRow[] _craftRows;
    private bool _isWorkshopView;
    /// <summary>
    /// True only inside the try/finally of TryPurchaseCart and TryCraftCart; event handlers and
    /// craft rows check it so they don't clamp or refresh carts while those carts are being
    /// consumed.
    /// </summary>
    private bool _isCartTransaction;

    /// <summary>
    /// Every inventory access goes through here; an unassigned or destroyed serialized reference
    /// falls back to the singleton through Unity's overloaded null comparison.
    /// </summary>
    public Inventory TargetInventory => inventory != null ? inventory : Inventory.Instance;

    /// <summary>Внутренняя смена инвентаря при подтверждённой покупке — не влияет на доступность корзины.</summary>
    public bool IsCartTransaction => _isCartTransaction;

    /// <summary>
    /// The button is reparented and its label resolved before the rows are cached; ShowShopView
    /// runs last so that the window starts on the shelf tab with the purchase label.
    /// </summary>
    private void Awake()
    {
        // ShowWorkshopView deactivates shopViewRoot, so a confirm button left inside it would
        // disappear on the workshop tab.
        EnsureConfirmButtonOutsideShopPanel();
        ResolveConfirmButtonLabel();

        CacheShopRows();
        CacheCraftRows();

        if (confirmPurchaseButton != null)
        {
            confirmPurchaseButton.onClick.AddListener(OnConfirmPurchaseClicked);
        }

        if (shopTabButton != null)
        {
            shopTabButton.onClick.AddListener(ShowShopView);
        }

        if (workshopTabButton != null)
        {
            workshopTabButton.onClick.AddListener(ShowWorkshopView);
        }

        ShowShopView();
    }

    /// <summary>
    /// Subscriptions are made on every enable and removed in OnDisable, so handlers are never added
    /// twice. Rows are re-cached before totals and row displays are refreshed.
    /// </summary>
    private void OnEnable()
    {
        SubscribeCurrencyEvents();
        SubscribeInventoryEvents();
        RefreshShopDisplay();
        CacheShopRows();
        CacheCraftRows();
        RefreshCartTotal();
        RefreshAllRowOwned();
        RefreshAllCraftRows();

        if (openDialogueOnEnable)
        {
            OpenShopDialogue();
        }
    }

    private void OnDisable()
    {
        UnsubscribeCurrencyEvents();
        UnsubscribeInventoryEvents();

        // Hides the window without ending the conversation, so the next OpenShopDialogue can
        // resume it.
        if (resumeDialogueWhenReopening && dialogueRuntime != null)
        {
            dialogueRuntime.HidePreserveState();
        }
    }

    private void CacheShopRows()
    {
        // Passing true includes inactive objects, which is needed because the hidden tab's root is
        // inactive. Without a root, the whole controller hierarchy is searched.
        _shopRows = shopViewRoot != null
            ? shopViewRoot.GetComponentsInChildren<ShopItemRow>(true)
            : GetComponentsInChildren<ShopItemRow>(true);
    }

    private void CacheCraftRows()
    {
        _craftRows = workshopViewRoot != null
            ? workshopViewRoot.GetComponentsInChildren<ShopInkCraftRow>(true)
            : GetComponentsInChildren<ShopInkCraftRow>(true);
    }

    private void EnsureConfirmButtonOutsideShopPanel()
    {
        if (confirmPurchaseButton == null || shopViewRoot == null)
        {
            return;
        }

        Transform buttonTransform = confirmPurchaseButton.transform;
        if (!buttonTransform.IsChildOf(shopViewRoot.transform))
        {
            return;
        }

        // Moves the button to the tab root's parent; passing true keeps its on-screen position.
        buttonTransform.SetParent(shopViewRoot.transform.parent, true);
    }

    /// <summary>Если подпись не назначена, она берётся из дочернего Text (TMP) кнопки.</summary>
    private void ResolveConfirmButtonLabel()
    {
        // An explicitly assigned label wins; otherwise the first TMP_Text under the button is
        // used, inactive ones included.
        if (confirmPurchaseButtonLabel != null || confirmPurchaseButton == null)
        {
            return;
        }

        confirmPurchaseButtonLabel = confirmPurchaseButton.GetComponentInChildren<TMP_Text>(true);
    }

    private void SubscribeCurrencyEvents()
    {
        // If no CurrencyManager exists at enable time, nothing is subscribed, and the money texts
        // change only through explicit RefreshShopDisplay calls.
        if (CurrencyManager.Instance == null)
        {
            return;
        }

        CurrencyManager.Instance.OnMoneyChanged += OnMoneyChangedHandler;
        CurrencyManager.Instance.OnReputationChanged += OnReputationChangedHandler;
    }

    private void UnsubscribeCurrencyEvents()
    {
        if (CurrencyManager.Instance == null)
        {
            return;
        }

        CurrencyManager.Instance.OnMoneyChanged -= OnMoneyChangedHandler;
        CurrencyManager.Instance.OnReputationChanged -= OnReputationChangedHandler;
    }

    /// <summary>
    /// The money text updates even during checkout; clamping and totals wait, because the checkout
    /// methods refresh everything after clearing the flag.
    /// </summary>
    private void OnMoneyChangedHandler(int value)
    {
        ApplyMoneyText(value);
        if (_isCartTransaction)
        {
            return;
        }

        RefreshAllCraftRows();
        // Asks each shelf row to shrink its cart to what the new balance allows, before the total
        // is recomputed from those rows.
        ClampShopRowCarts();
        RefreshCartTotal();
    }

    private void SubscribeInventoryEvents()
    {
        if (TargetInventory == null)
        {
            return;
        }

        TargetInventory.OnResourcesChanged += OnInventoryResourcesChangedHandler;
    }

    private void UnsubscribeInventoryEvents()
    {
        if (TargetInventory == null)
        {
            return;
        }

        TargetInventory.OnResourcesChanged -= OnInventoryResourcesChangedHandler;
    }

    /// <summary>
    /// A resource change only affects workshop rows (their stock text and max portions) and the
    /// total.
    /// </summary>
    private void OnInventoryResourcesChangedHandler()
    {
        if (_isCartTransaction)
        {
            return;
        }

        RefreshAllCraftRows();
        RefreshCartTotal();
    }

    private void OnReputationChangedHandler(int value)
    {
        ApplyReputationText(value);
    }

    /// <summary>
    /// Pulls the current values instead of waiting for events; it is called after each checkout and
    /// on enable.
    /// </summary>
    public void RefreshShopDisplay()
    {
        if (CurrencyManager.Instance == null)
        {
            return;
        }

        ApplyMoneyText(CurrencyManager.Instance.Money);
        ApplyReputationText(CurrencyManager.Instance.GlobalReputation);
    }

    private void ApplyMoneyText(int money)
    {
        if (moneyText == null)
        {
            return;
        }

        moneyText.text = string.Format(moneyTextFormat, money);
    }

    private void ApplyReputationText(int reputation)
    {
        if (reputationText == null)
        {
            return;
        }

        reputationText.text = string.Format(reputationTextFormat, reputation);
    }

    /// <summary>
    /// Returns 0 without a CurrencyManager, which makes the craft rows' money cap 0.
    /// </summary>
    public int GetMoney()
    {
        return CurrencyManager.Instance != null ? CurrencyManager.Instance.Money : 0;
    }

    public int GetReputation()
    {
        return CurrencyManager.Instance != null ? CurrencyManager.Instance.GlobalReputation : 0;
    }

    /// <summary>
    /// Returns false without a CurrencyManager, so the confirm button stays disabled in both tabs.
    /// </summary>
    public bool CanAfford(int price)
    {
        return CurrencyManager.Instance != null && CurrencyManager.Instance.CanAfford(price);
    }

    /// <summary>Обновляет сумму корзины и доступность кнопки для текущей вкладки.</summary>
    public void RefreshCartTotal()
    {
        if (_isWorkshopView)
        {
            RefreshCraftCartTotal();
            return;
        }

        RefreshPurchaseCartTotal();
    }

    private void RefreshPurchaseCartTotal()
    {
        if (_shopRows == null || _shopRows.Length == 0)
        {
            CacheShopRows();
        }

        // Sums every shelf row's line total; for example, lines of 120 and 80 give 200, and the
        // button enables only if CanAfford(200) holds.
        int total = 0;
        if (_shopRows != null)
        {
            foreach (ShopItemRow row in _shopRows)
            {
                if (row != null)
                {
                    total += row.GetLineTotal();
                }
            }
        }

        if (cartTotalText != null)
        {
            // An empty cart shows blank text rather than "0".
            cartTotalText.text = total > 0 ? total.ToString() : string.Empty;
        }

        if (confirmPurchaseButton != null)
        {
            confirmPurchaseButton.interactable = total > 0 && CanAfford(total);
        }

        ApplyConfirmButtonLabel(forCraft: false);
    }

    private void RefreshCraftCartTotal()
    {
        if (_craftRows == null || _craftRows.Length == 0)
        {
            CacheCraftRows();
        }

        // anyInCart, not total > 0, gates the button, so portions with a craftCost of 0 can still
        // be confirmed.
        int total = 0;
        bool anyInCart = false;
        bool resourcesOk = true;

        if (_craftRows != null)
        {
            foreach (ShopInkCraftRow row in _craftRows)
            {
                if (row == null || row.CartQuantity <= 0)
                {
                    continue;
                }

                anyInCart = true;
                total += row.GetLineTotal();

                Resource res = row.RequiredResource;
                if (res != null && TargetInventory != null)
                {
                    // For example, 2 resource per portion and 3 portions need 6. Each row is
                    // checked alone against the full stock, not summed with other rows that use
                    // the same resource.
                    int need = row.ResourceAmountPerCraft * row.CartQuantity;
                    if (!TargetInventory.HasResource(res, need))
                    {
                        resourcesOk = false;
                    }
                }
            }
        }

        if (cartTotalText != null)
        {
            cartTotalText.text = total > 0 ? total.ToString() : string.Empty;
        }

        if (confirmPurchaseButton != null)
        {
            confirmPurchaseButton.interactable = anyInCart && resourcesOk && CanAfford(total);
        }

        ApplyConfirmButtonLabel(forCraft: true);
    }

    private void ApplyConfirmButtonLabel(bool forCraft)
    {
        if (confirmPurchaseButtonLabel == null)
        {
            return;
        }

        confirmPurchaseButtonLabel.text = forCraft
            ? craftButtonLabel
            : purchaseButtonLabel;
    }

    private void RefreshAllRowOwned()
    {
        if (_shopRows == null)
        {
            return;
        }

        foreach (ShopItemRow row in _shopRows)
        {
            row?.RefreshOwned();
        }
    }

    private void ClampShopRowCarts()
    {
        if (_shopRows == null)
        {
            return;
        }

        foreach (ShopItemRow row in _shopRows)
        {
            row?.ClampCartToAffordable();
        }
    }

    private void RefreshAllCraftRows()
    {
        if (_craftRows == null)
        {
            return;
        }

        foreach (ShopInkCraftRow row in _craftRows)
        {
            row?.OnResourcesOrMoneyChanged();
        }
    }

    private void OnConfirmPurchaseClicked()
    {
        if (_isWorkshopView)
        {
            TryCraftCart();
            return;
        }

        TryPurchaseCart();
    }

    /// <summary>
    /// Оформление корзины с полки магазина. Возвращает true при успешной покупке.
    /// </summary>
    public bool TryPurchaseCart()
    {
        // Works in two passes: the first validates every row and sums the cost without changing
        // anything, the second spends money and grants ink.
        if (CurrencyManager.Instance == null || TargetInventory == null)
        {
            Debug.LogWarning("ShopController: нет CurrencyManager или Inventory.", this);
            return false;
        }

        CacheShopRows();
        int total = 0;

        foreach (ShopItemRow row in _shopRows)
        {
            if (row == null || row.CartQuantity <= 0)
            {
                continue;
            }

            if (row.Ink == null)
            {
                Debug.LogWarning("ShopController: в корзине строка без чернил.", row);
                continue;
            }

            // One row over its daily limit rejects the whole cart before any money is spent. The
            // limit and quantity are both in ink units, not packs.
            if (!ShopDailyStock.CanBuy(row.Ink, row.DailyShopStockInk, row.CartInkQuantity))
            {
                return false;
            }

            total += row.GetLineTotal();
        }

        // Unlike the workshop, a purchase with a total of 0 is rejected.
        if (total <= 0)
        {
            return false;
        }

        if (!CanAfford(total))
        {
            return false;
        }

        // Set before spending so the money and inventory events fired by the loop below are
        // ignored; finally clears it even on an early return or an exception.
        _isCartTransaction = true;
        try
        {
            // Can still fail after CanAfford; carts are then left untouched and no ink is granted.
            if (!CurrencyManager.Instance.TrySpendMoney(total))
            {
                return false;
            }

            foreach (ShopItemRow row in _shopRows)
            {
                if (row == null || row.Ink == null || row.CartQuantity <= 0)
                {
                    continue;
                }

                // For each row: count the purchase against today's stock, add the ink, show the
                // notification, then empty the row's cart.
                ShopDailyStock.RegisterPurchase(row.Ink, row.CartInkQuantity);
                TargetInventory.AddInk(row.Ink, row.CartInkQuantity);
                AcquisitionNotificationCanvas.NotifyInk(row.Ink, row.CartInkQuantity);
                row.ResetCart();
            }
        }
        finally
        {
            _isCartTransaction = false;
        }

        // These run after the flag is cleared, catching up on everything the handlers skipped
        // during checkout.
        RefreshCartTotal();
        RefreshShopDisplay();
        RefreshAllRowOwned();
        return true;
    }

    /// <summary>Оформление корзины с вкладки «Мастерская» (создание чернил за деньги и ресурс).</summary>
    public bool TryCraftCart()
    {
        // Validates and snapshots all rows into PendingCraftOrder, spends the total, consumes
        // resources with rollback on failure, and grants ink only after every resource has been
        // taken.
        if (CurrencyManager.Instance == null || TargetInventory == null)
        {
            Debug.LogWarning("ShopController: нет CurrencyManager или Inventory.", this);
            return false;
        }

        CacheCraftRows();
        List<PendingCraftOrder> orders = new List<PendingCraftOrder>();
        int total = 0;

        foreach (ShopInkCraftRow row in _craftRows)
        {
            if (row == null || row.CartQuantity <= 0)
            {
                continue;
            }

            if (row.ResultInk == null)
            {
                Debug.LogWarning("ShopController: в корзине крафта строка без результата.", row);
                continue;
            }

            int packs = row.CartQuantity;
            Resource resource = row.RequiredResource;
            int resAmount = resource != null ? row.ResourceAmountPerCraft * packs : 0;
            // A single row short on its resource aborts the whole craft before money or resources
            // change.
            if (resource != null && !TargetInventory.HasResource(resource, resAmount))
            {
                return false;
            }

            int lineTotal = row.GetLineTotal();
            orders.Add(new PendingCraftOrder(
                row,
                row.ResultInk,
                packs,
                row.InkAmountPerCraft * packs,
                resource,
                resAmount,
                lineTotal));
            total += lineTotal;
        }

        // Only a negative total is rejected here, so free crafts (total 0) go through.
        if (orders.Count == 0 || total < 0)
        {
            return false;
        }

        if (!CanAfford(total))
        {
            return false;
        }

        _isCartTransaction = true;

        // Records each resource consumed so far, so that a later failure can return exactly those
        // amounts.
        List<(Resource res, int amt)> consumed = new List<(Resource, int)>();
        try
        {
            if (!CurrencyManager.Instance.TrySpendMoney(total))
            {
                return false;
            }

            foreach (PendingCraftOrder order in orders)
            {
                if (order.Resource == null || order.ResourceAmount <= 0)
                {
                    continue;
                }

                // On failure, the resources already taken are added back, the full total is
                // refunded with AddMoney, carts stay as they were and no ink is granted.
                if (!TargetInventory.TryConsumeResource(order.Resource, order.ResourceAmount))
                {
                    foreach ((Resource res, int amt) in consumed)
                    {
                        TargetInventory.AddResource(res, amt);
                    }

                    CurrencyManager.Instance.AddMoney(total);
                    Debug.LogWarning("ShopController: не удалось списать ресурс при крафте, деньги возвращены.", this);
                    return false;
                }

                consumed.Add((order.Resource, order.ResourceAmount));
            }

            // Ink is granted only after all resources were consumed, so a failed craft never
            // leaves partial ink in the inventory.
            foreach (PendingCraftOrder order in orders)
            {
                TargetInventory.AddInk(order.Ink, order.InkAmount);
                AcquisitionNotificationCanvas.NotifyInk(order.Ink, order.InkAmount);
                order.Row.ResetCart();
            }
        }
        finally
        {
            _isCartTransaction = false;
        }

        RefreshCartTotal();
        RefreshShopDisplay();
        RefreshAllCraftRows();
        return true;
    }

    /// <summary>
    /// Покупка одной строкой (без корзины). Учитывает дневной лимит магазина.
    /// </summary>
    public bool TryPurchaseInk(Ink ink, int quantity, int totalPrice)
    {
        // Buys without a cart: quantity is in ink units, and totalPrice is charged as given by the
        // caller. The flag is not set, so the handlers run during this call.
        if (ink == null || quantity <= 0)
        {
            return false;
        }

        if (CurrencyManager.Instance == null || TargetInventory == null)
        {
            Debug.LogWarning("ShopController: нет CurrencyManager или Inventory.", this);
            return false;
        }

        CacheShopRows();
        int dailyStock = 0;

        if (_shopRows != null)
        {
            foreach (ShopItemRow row in _shopRows)
            {
                if (row == null || row.Ink != ink)
                {
                    continue;
                }

                // DailyShopStock is taken from the first shelf row showing the same ink. If no row
                // matches, it stays 0, the limit is 0, and CanBuy returns false.
                dailyStock = row.DailyShopStock;
                break;
            }
        }

        // Converts packs into ink units; for example, 3 packs at an InkUnitsPerPack of 100 allow
        // 300 ink today.
        int dailyLimitInk = dailyStock * ShopItemRow.InkUnitsPerPack;
        if (!ShopDailyStock.CanBuy(ink, dailyLimitInk, quantity))
        {
            return false;
        }

        if (!CurrencyManager.Instance.TrySpendMoney(totalPrice))
        {
            return false;
        }

        ShopDailyStock.RegisterPurchase(ink, quantity);
        TargetInventory.AddInk(ink, quantity);
        AcquisitionNotificationCanvas.NotifyInk(ink, quantity);
        RefreshCartTotal();
        RefreshShopDisplay();
        RefreshAllRowOwned();
        return true;
    }

    /// <summary>
    /// Adds ink directly, with no charge and no daily-stock record, then refreshes the rows' owned
    /// counts.
    /// </summary>
    public void AddInk(Ink ink, int amount)
    {
        if (TargetInventory == null)
        {
            Debug.LogWarning("ShopController: Inventory не найден.", this);
            return;
        }

        TargetInventory.AddInk(ink, amount);
        RefreshAllRowOwned();
    }

    public void ShowShopView()
    {
        // The flag is set before RefreshCartTotal so that the purchase branch and label are
        // chosen.
        _isWorkshopView = false;
        if (shopViewRoot != null)
        {
            shopViewRoot.SetActive(true);
        }

        if (workshopViewRoot != null)
        {
            workshopViewRoot.SetActive(false);
        }

        CacheShopRows();
        RefreshCartTotal();
        RefreshAllRowOwned();
    }

    public void ShowWorkshopView()
    {
        _isWorkshopView = true;
        if (shopViewRoot != null)
        {
            shopViewRoot.SetActive(false);
        }

        if (workshopViewRoot != null)
        {
            workshopViewRoot.SetActive(true);
        }

        CacheCraftRows();
        // Craft rows are clamped before the total is computed, so the total reflects the reduced
        // quantities.
        RefreshAllCraftRows();
        RefreshCartTotal();
    }

    public void OpenShopDialogue()
    {
        if (dialogueRuntime == null || openingDialogue == null)
        {
            Debug.LogWarning("ShopController: назначьте Dialogue Window Runtime и Opening Dialogue.", this);
            return;
        }

        // Resumes only when resuming is enabled and the runtime reports an unfinished
        // conversation; otherwise it starts again from openingDialogue.
        if (resumeDialogueWhenReopening && dialogueRuntime.HasDialogueInProgress)
        {
            dialogueRuntime.ShowResume();
            return;
        }

        dialogueRuntime.StartDialog(openingDialogue, shopkeeperName);
    }
}

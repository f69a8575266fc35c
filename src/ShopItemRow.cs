/*
 * Runs one shop row for one ink type, sold in packs of 100 units. The row keeps a cart count in
 * packs, limited by a per-row cap, by the packs left in today's stock from ShopDailyStock, and by
 * the packs the parent ShopController's money covers. Every change to the count asks the shop to
 * recompute the cart total. A day change from CustomerManager empties the cart and refreshes the
 * stock shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ShopItemRow : MonoBehaviour
{
    /// <summary>
    /// Stock and cart counts are kept in packs and multiplied by this to get ink units.
    /// </summary>
    public const int InkUnitsPerPack = 100;

    [SerializeField] private Ink ink;
    [FormerlySerializedAs("ownedCountText")]
    [SerializeField] private TMP_Text availableCountText;
    [SerializeField] private Image itemIcon;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private TMP_Text quantityText;
    [SerializeField] private Button minusButton;
    [SerializeField] private Button plusButton;
    [FormerlySerializedAs("pricePerUnit")]
    [SerializeField, Tooltip("Цена за одну порцию (100 штук чернил).")]
    private int pricePerPack = 100;

    [SerializeField, Tooltip("Сколько порций (×100 шт.) можно купить за игровой день.")]
    private int dailyShopStock = 10;

    [SerializeField] private int maxCartQuantity = 999;

    private int _cartPackQuantity;
    private ShopController _shop;

    public Ink Ink => ink;
    /// <summary>Количество порций в корзине (каждая = <see cref="InkUnitsPerPack"/> шт.).</summary>
    public int CartQuantity => _cartPackQuantity;
    public int CartInkQuantity => _cartPackQuantity * InkUnitsPerPack;
    public int PricePerPack => pricePerPack;
    /// <summary>Лимит покупок пачками за день (порции по 100 шт.).</summary>
    public int DailyShopStock => dailyShopStock;
    public int DailyShopStockInk => dailyShopStock * InkUnitsPerPack;

    private void Awake()
    {
        // Can be null when the row has no ShopController above it; every later call to it is
        // null-conditional.
        _shop = GetComponentInParent<ShopController>();

        if (minusButton != null)
            minusButton.onClick.AddListener(() => AddDelta(-1));

        if (plusButton != null)
            plusButton.onClick.AddListener(() => AddDelta(1));
    }

    private void OnEnable()
    {
        CustomerManager.OnDayChanged += OnDayChangedHandler;
        RefreshAvailableDisplay();
        UpdateQuantityDisplay();
        // Runs after the display update and redraws the count only when it had to lower it, e.g.
        // after money was spent while the row was hidden.
        ClampCartToDailyLimit();
    }

    private void OnDisable()
    {
        CustomerManager.OnDayChanged -= OnDayChangedHandler;
    }

    private void OnDayChangedHandler(int _)
    {
        _cartPackQuantity = 0;
        UpdateQuantityDisplay();
        RefreshAvailableDisplay();
        _shop?.RefreshCartTotal();
    }

    public void RefreshOwned()
    {
        RefreshAvailableDisplay();
    }

    /// <summary>Сколько порций ещё можно купить сегодня.</summary>
    public int GetRemainingPacksToBuyToday()
    {
        int totalInkUnits = ink != null
            ? ShopDailyStock.GetRemaining(ink, DailyShopStockInk)
            : 0;
        // Integer division drops part packs: 250 units left shows as 2 packs. A row with no ink
        // always reports 0.
        return totalInkUnits / InkUnitsPerPack;
    }

    public void RefreshAvailableDisplay()
    {
        if (availableCountText != null)
            availableCountText.text = GetRemainingPacksToBuyToday().ToString();

        if (priceText != null)
            priceText.text = $"{pricePerPack} / {InkUnitsPerPack}";
    }

    private void AddDelta(int delta)
    {
        int max = GetMaxCartQuantity();
        // The clamp runs on every press, so a cart of 3 with a new maximum of 2 drops to 2 even on
        // plus.
        _cartPackQuantity = Mathf.Clamp(_cartPackQuantity + delta, 0, max);
        UpdateQuantityDisplay();
        _shop?.RefreshCartTotal();
    }

    private int GetMaxCartQuantity()
    {
        // Example: cap 999, 5 packs left, money 350 and price 100 give min(999, 5, 3) = 3. A price
        // of 0 or below skips the money limit.
        int max = Mathf.Min(maxCartQuantity, GetRemainingPacksToBuyToday());
        if (_shop != null && pricePerPack > 0)
            max = Mathf.Min(max, _shop.GetMoney() / pricePerPack);
        // Keeps the limit at zero or above when money is negative.
        return Mathf.Max(0, max);
    }

    private void ClampCartToDailyLimit()
    {
        int max = GetMaxCartQuantity();
        if (_cartPackQuantity <= max)
            return;

        _cartPackQuantity = max;
        UpdateQuantityDisplay();
    }

    public void ClampCartToAffordable()
    {
        // The daily-limit clamp already includes the money limit, so both names do the same work.
        ClampCartToDailyLimit();
    }

    private void UpdateQuantityDisplay()
    {
        if (quantityText != null)
            quantityText.text = _cartPackQuantity > 0
                ? $"{_cartPackQuantity}×{InkUnitsPerPack}"
                : "0";
    }

    /// <summary>Стоимость позиции: порции × цена за порцию.</summary>
    public int GetLineTotal() => _cartPackQuantity * pricePerPack;

    public void ResetCart()
    {
        _cartPackQuantity = 0;
        UpdateQuantityDisplay();
    }
}
